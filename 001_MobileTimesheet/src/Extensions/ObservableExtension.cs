using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace MobileTimesheet.Extensions
{
    public static class ObservableExtension
    {
        public static IObservable<T> Merge<T>(this IObservable<T> source, IObservable<T> right)
        {
            return Observable.Create<T>(obs =>
            {
                var disp = new CompositeDisposable();
                // A fresh subject per subscriber keeps each observer's merged stream separate; the
                // subject is subscribed first so no early value from either source is missed.
                var subj = new Subject<T>();
                disp.Add(subj.Subscribe(obs));
                disp.Add(source.Subscribe(subj));
                disp.Add(right.Subscribe(subj));
                return disp;
            });
        }
    }
}
