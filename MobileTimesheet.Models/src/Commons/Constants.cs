namespace MobileTimesheet.Commons
{
    public static class Constants
    {
        /// <summary>
        /// The tenant's API base URL, set once the tenant id is resolved.
        /// </summary>
        public static string BaseEndpoint { get; set; }

        /// <summary>
        /// The tenant directory: the list of tenant ids and their API base URLs.
        /// </summary>
        public static string TenantDirectoryUrl { get; set; } = "https://www.tenant-directory.example/_l0cal.json";
    }
}
