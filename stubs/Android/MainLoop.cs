// Stand-in for the Android main (UI) thread: one thread that runs posted work in order, with a
// SynchronizationContext so awaits in UI code come back to it, and a way to wait until idle.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms.Platform.Android
{
    public static class MainLoop
    {
        private static readonly BlockingCollection<Action> Queue = new BlockingCollection<Action>();
        private static readonly Stopwatch Clock = Stopwatch.StartNew();
        private static Thread _thread;
        private static int _pending;
        private static int _requests;
        private static long _lastActivity;

        public static event Action AfterWork;

        public static bool IsMainThread => Thread.CurrentThread == _thread;

        internal static void EnsureStarted()
        {
            lock (Queue)
            {
                if (_thread != null) return;
                // Work is not idle while an HTTP request is in flight.
                DiagnosticListener.AllListeners.Subscribe(System.Reactive.Observer.Create<DiagnosticListener>(listener =>
                {
                    if (listener.Name != "HttpHandlerDiagnosticListener") return;
                    listener.Subscribe(System.Reactive.Observer.Create<KeyValuePair<string, object>>(e =>
                    {
                        if (e.Key == "System.Net.Http.HttpRequestOut.Start") Interlocked.Increment(ref _requests);
                        if (e.Key != "System.Net.Http.HttpRequestOut.Stop") return;
                        Interlocked.Decrement(ref _requests);
                        Interlocked.Exchange(ref _lastActivity, Clock.ElapsedMilliseconds);
                    }));
                }));
                _thread = new Thread(Run) { IsBackground = true, Name = "main" };
                _thread.Start();
            }
        }

        public static void Post(Action action)
        {
            EnsureStarted();
            Interlocked.Increment(ref _pending);
            Interlocked.Exchange(ref _lastActivity, Clock.ElapsedMilliseconds);
            Queue.Add(action);
        }

        /// <summary>Runs the function on the main thread and waits for it (and its awaits).</summary>
        public static T Invoke<T>(Func<Task<T>> function)
        {
            if (IsMainThread)
            {
                return function().GetAwaiter().GetResult();
            }

            var done = new TaskCompletionSource<T>();
            Post(async () =>
            {
                try
                {
                    done.SetResult(await function());
                }
                catch (Exception ex)
                {
                    done.SetException(ex);
                }
            });
            return done.Task.GetAwaiter().GetResult();
        }

        public static T Invoke<T>(Func<T> function) => Invoke(() => Task.FromResult(function()));

        public static void Invoke(Action action) => Invoke(() => { action(); return true; });

        /// <summary>
        /// Waits until no work has been queued or run for the quiet time (or the limit passes).
        /// </summary>
        public static bool WaitForIdle(int quietMilliseconds = 300, int limitMilliseconds = 15000)
        {
            var start = Clock.ElapsedMilliseconds;
            while (Clock.ElapsedMilliseconds - start < limitMilliseconds)
            {
                if (Volatile.Read(ref _pending) == 0 && Volatile.Read(ref _requests) <= 0 && Clock.ElapsedMilliseconds - Interlocked.Read(ref _lastActivity) >= quietMilliseconds)
                {
                    return true;
                }

                Thread.Sleep(20);
            }

            return false;
        }

        private static void Run()
        {
            SynchronizationContext.SetSynchronizationContext(new MainLoopSynchronizationContext());
            foreach (var action in Queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                    AfterWork?.Invoke();
                }
                catch (Exception ex)
                {
                    // Reported as Android would; the loop goes on so the console stays usable.
                    Console.Error.WriteLine("Unhandled exception on the main thread: " + ex);
                }
                finally
                {
                    Interlocked.Exchange(ref _lastActivity, Clock.ElapsedMilliseconds);
                    Interlocked.Decrement(ref _pending);
                }
            }
        }

        private class MainLoopSynchronizationContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => MainLoop.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsMainThread) d(state); else Invoke(() => d(state));
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
