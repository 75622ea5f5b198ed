// Stand-in for Sextant: pushes the page that ReactiveUI's view locator finds for a view model
// onto a Xamarin.Forms NavigationPage, and tells the view model through INavigable.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using ReactiveUI;
using Sextant.XamForms;
using Splat;
using Xamarin.Forms;

namespace Sextant
{
    public interface IViewModel
    {
        string Id { get; }
    }

    public interface INavigationParameter : IDictionary<string, object>
    {
    }

    public class NavigationParameter : Dictionary<string, object>, INavigationParameter
    {
    }

    public interface INavigable : IViewModel
    {
        IObservable<Unit> WhenNavigatedTo(INavigationParameter parameter);
        IObservable<Unit> WhenNavigatedFrom(INavigationParameter parameter);
        IObservable<Unit> WhenNavigatingTo(INavigationParameter parameter);
    }

    public interface IParameterViewStackService
    {
        IObservable<Unit> PushPage(INavigable viewModel, string contract = null, bool resetStack = false, bool animate = true);
        IObservable<Unit> PopPage(bool animate = true);
        IObservable<Unit> PopToRootPage(bool animate = true);
    }

    public class ParameterViewStackService : IParameterViewStackService
    {
        private readonly NavigationView _view;

        public ParameterViewStackService(NavigationView view) => _view = view;

        public IObservable<Unit> PushPage(INavigable viewModel, string contract = null, bool resetStack = false, bool animate = true)
        {
            // Every push gives the view model a new, empty parameter, while Sextant's service
            // takes the parameter from the caller.
            var parameter = new NavigationParameter();
            return Observable.Defer(() => viewModel.WhenNavigatingTo(parameter))
                .ObserveOn(_view.MainScheduler)
                .SelectMany(_ =>
                {
                    var page = (Page)ViewLocator.Current.ResolveView(viewModel, contract)
                        ?? throw new InvalidOperationException($"No view is registered for {viewModel.GetType().Name}.");
                    ((IViewFor)page).ViewModel = viewModel;
                    return _view.PushPage(page, resetStack, animate).ToObservable();
                })
                .SelectMany(_ => viewModel.WhenNavigatedTo(parameter));
        }

        public IObservable<Unit> PopPage(bool animate = true) =>
            Observable.Defer(() => _view.Navigation.NavigationStack.Count > 1 ? _view.PopAsync(animate).ToObservable() : Observable.Return<Page>(null))
                .SubscribeOn(_view.MainScheduler)
                .SelectMany(NavigatedFrom);

        public IObservable<Unit> PopToRootPage(bool animate = true) =>
            Observable.Defer(() =>
                {
                    var popped = _view.Navigation.NavigationStack.Skip(1).Reverse().ToList();
                    return _view.PopToRootAsync(animate).ToObservable().Select(_ => popped);
                })
                .SubscribeOn(_view.MainScheduler)
                .SelectMany(popped => popped.Select(NavigatedFrom).DefaultIfEmpty(Observable.Return(Unit.Default)).Concat().LastOrDefaultAsync());

        private static IObservable<Unit> NavigatedFrom(Page page) =>
            (page as IViewFor)?.ViewModel is INavigable navigable
                ? navigable.WhenNavigatedFrom(new NavigationParameter())
                : Observable.Return(Unit.Default);
    }

    public static class DependencyResolverMixins
    {
        public static IMutableDependencyResolver RegisterNavigationView<TView>(this IMutableDependencyResolver resolver, Func<TView> navigationViewFactory)
            where TView : NavigationView
        {
            var view = navigationViewFactory();
            resolver.RegisterConstant(view, typeof(NavigationView));
            return resolver;
        }

        public static IMutableDependencyResolver RegisterParameterViewStackService(this IMutableDependencyResolver resolver)
        {
            var view = Locator.Current.GetService<NavigationView>();
            resolver.RegisterConstant(new ParameterViewStackService(view), typeof(IParameterViewStackService));
            return resolver;
        }

        public static IMutableDependencyResolver RegisterView<TView, TViewModel>(this IMutableDependencyResolver resolver, string contract = null)
            where TView : IViewFor<TViewModel>, new()
            where TViewModel : class, IViewModel
        {
            resolver.Register(() => new TView(), typeof(IViewFor<TViewModel>), contract);
            return resolver;
        }
    }
}

namespace Sextant.XamForms
{
    public static class DependencyResolverMixins
    {
        public static NavigationView GetNavigationView(this IReadonlyDependencyResolver resolver) =>
            resolver.GetService<NavigationView>();
    }

    /// <summary>
    /// The app's navigation page; page changes run on the main scheduler.
    /// </summary>
    public class NavigationView : NavigationPage
    {
        /// <summary>
        /// The background scheduler and view locator are ignored in this stub, which resolves views
        /// through ViewLocator.Current. Sextant's NavigationView uses the locator it is given.
        /// </summary>
        public NavigationView(IScheduler mainScheduler, IScheduler backgroundScheduler, IViewLocator viewLocator)
        {
            MainScheduler = mainScheduler;
        }

        public IScheduler MainScheduler { get; }

        public async System.Threading.Tasks.Task<Unit> PushPage(Page page, bool resetStack, bool animate)
        {
            var previous = Navigation.NavigationStack.ToList();
            await PushAsync(page, animate);
            if (resetStack)
            {
                foreach (var old in previous)
                {
                    Navigation.RemovePage(old);
                }
            }

            return Unit.Default;
        }
    }
}
