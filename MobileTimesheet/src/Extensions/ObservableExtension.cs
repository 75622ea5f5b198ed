/*
 * Merges two observables into one stream for each subscriber. Values and errors from either source
 * pass through a shared subject to the observer, and a shared countdown decides when the merged
 * stream completes.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;

namespace MobileTimesheet.Extensions
{
    public static class ObservableExtension
    {
        public static IObservable<T> Merge<T>(this IObservable<T> source, IObservable<T> right)
        {
            return Observable.Create<T>(obs =>
            {
                var disp = new CompositeDisposable();
                var subj = new Subject<T>();
                // The subject is subscribed to the observer before either source, so no early
                // value is lost.
                disp.Add(subj.Subscribe(obs));
                // The merged stream completes only once both sources have completed.
                var pending = 2;
                // Interlocked keeps the countdown correct if the sources complete on different
                // threads: the first completion takes it from 2 to 1, and the second takes it to 0
                // and fires OnCompleted.
                Action completed = () => { if (Interlocked.Decrement(ref pending) == 0) subj.OnCompleted(); };
                disp.Add(source.Subscribe(subj.OnNext, subj.OnError, completed));
                disp.Add(right.Subscribe(subj.OnNext, subj.OnError, completed));
                // Disposing unsubscribes both sources and the observer.
                return disp;
            });
        }
    }
}
