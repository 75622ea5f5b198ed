namespace MobileTimesheet.Commons
{
    public static class Constants
    {
        /// <summary>
        /// The tenant's API base URL, set once the tenant id is resolved.
        /// </summary>
        public static string BaseEndpoint { get; set; }
    }
}
