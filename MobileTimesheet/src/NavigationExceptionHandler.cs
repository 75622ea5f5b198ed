/*
 * Observer set as ReactiveUI's default exception handler. It breaks into an attached debugger,
 * then rethrows the exception on the main thread scheduler so it surfaces as an unhandled error
 * there.
 */
using System;
using System.Diagnostics;
using System.Reactive.Concurrency;
using ReactiveUI;

namespace MobileTimesheet
{
    public class NavigationExceptionHandler : IObserver<Exception>
    {
        public void OnNext(Exception ex)
        {
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }

            // Throwing inside a scheduled action moves the exception out of the reporting pipeline
            // and onto the main thread.
            RxApp.MainThreadScheduler.Schedule(() => { throw ex; });
        }

        public void OnError(Exception ex)
        {
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }

            RxApp.MainThreadScheduler.Schedule(() => { throw ex; });
        }

        public void OnCompleted()
        {
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }

            RxApp.MainThreadScheduler.Schedule(() => { throw new NotImplementedException(); });
        }
    }
}
