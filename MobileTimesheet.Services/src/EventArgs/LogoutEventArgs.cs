/*
 * Event-args type that carries no data beyond System.EventArgs.
 */
using System;

namespace MobileTimesheet.Services.EventArgs
{
    public class LogoutEventArgs : System.EventArgs
    {
        public LogoutEventArgs()
        {
        }
    }
}
