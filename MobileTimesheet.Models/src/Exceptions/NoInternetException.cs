using System;

namespace MobileTimesheet.Models.Exceptions
{
    /// <summary>
    /// Raised where a call needs the network and the device has none.
    /// </summary>
    public class NoInternetException : Exception
    {
        public NoInternetException() : base("No internet connection. Please check your connection and try again.")
        {
        }
    }
}
