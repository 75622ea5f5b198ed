/*
 * Abstraction for a platform-specific way to close the running application.
 */
namespace MobileTimesheet.Interfaces
{
    public interface IApplicationMethod
    {
        void CloseApplication();
        
    }
}
