// Stand-in for the ReactiveUI.Fody helpers: [Reactive] and [ObservableAsProperty] mark the
// properties that the in-solution weaver (stubs/ReactiveUI.Fody) rewrites after compilation.
using System;
using System.Linq.Expressions;
using System.Reactive.Concurrency;
using System.Reflection;

namespace ReactiveUI.Fody.Helpers
{
    /// <summary>
    /// The setter raises PropertyChanged through RaiseAndSetIfChanged once woven.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ReactiveAttribute : Attribute
    {
    }

    /// <summary>
    /// The getter reads the helper that ToPropertyEx stored, once woven.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ObservableAsPropertyAttribute : Attribute
    {
    }

    public static class ObservableAsPropertyExtensions
    {
        /// <summary>
        /// Makes the helper of an [ObservableAsProperty] and stores it in the field "$Name" that
        /// the weaver adds for it.
        /// </summary>
        public static ObservableAsPropertyHelper<TRet> ToPropertyEx<TObj, TRet>(this IObservable<TRet> item, TObj source, Expression<Func<TObj, TRet>> property,
            TRet initialValue = default, bool deferSubscription = false, IScheduler scheduler = null)
            where TObj : ReactiveObject
        {
            var name = ((MemberExpression)property.Body).Member.Name;
            var helper = item.ToProperty(source, name, initialValue, deferSubscription, scheduler);
            for (var type = source.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField("$" + name, BindingFlags.Instance | BindingFlags.NonPublic);
                if (field != null)
                {
                    field.SetValue(source, helper);
                    return helper;
                }
            }

            throw new InvalidOperationException($"{name} is not woven as an [ObservableAsProperty].");
        }
    }
}
