// Stand-in for ReactiveUI.XamForms: pages and views that are IViewFor<T>, their ViewModel kept in
// step with BindingContext, and the activation fetcher (pages on Appearing/Disappearing, views
// while visible).
using System;
using System.Reactive.Linq;
using ReactiveUI;
using Xamarin.Forms;

namespace ReactiveUI.XamForms
{
    internal static class ViewModelProperty
    {
        public static BindableProperty Create<TView, TViewModel>() where TViewModel : class =>
            BindableProperty.Create(nameof(IViewFor.ViewModel), typeof(TViewModel), typeof(TView), null, BindingMode.OneWay,
                propertyChanged: (bindable, oldValue, newValue) => ((BindableObject)bindable).BindingContext = newValue);

        /// <summary>
        /// In this stub a BindingContext of another type, or null, leaves the view model as it was.
        /// ReactiveUI instead sets ViewModel to BindingContext as TViewModel, and so to null.
        /// </summary>
        public static TViewModel Sync<TViewModel>(BindableObject view, BindableProperty property) where TViewModel : class
        {
            // A BindingContext set from outside (a list item, a tab) becomes the view model.
            if (view.BindingContext is TViewModel viewModel && view.GetValue(property) != viewModel)
            {
                view.SetValue(property, viewModel);
            }

            return (TViewModel)view.GetValue(property);
        }
    }

    public class ReactiveContentPage<TViewModel> : ContentPage, IViewFor<TViewModel> where TViewModel : class
    {
        public static readonly BindableProperty ViewModelProperty = XamForms.ViewModelProperty.Create<ReactiveContentPage<TViewModel>, TViewModel>();

        public TViewModel ViewModel
        {
            get => (TViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (TViewModel)value;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            XamForms.ViewModelProperty.Sync<TViewModel>(this, ViewModelProperty);
        }
    }

    public class ReactiveTabbedPage<TViewModel> : TabbedPage, IViewFor<TViewModel> where TViewModel : class
    {
        public static readonly BindableProperty ViewModelProperty = XamForms.ViewModelProperty.Create<ReactiveTabbedPage<TViewModel>, TViewModel>();

        public TViewModel ViewModel
        {
            get => (TViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (TViewModel)value;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            XamForms.ViewModelProperty.Sync<TViewModel>(this, ViewModelProperty);
        }
    }

    public class ReactiveContentView<TViewModel> : ContentView, IViewFor<TViewModel> where TViewModel : class
    {
        public static readonly BindableProperty ViewModelProperty = XamForms.ViewModelProperty.Create<ReactiveContentView<TViewModel>, TViewModel>();

        public TViewModel ViewModel
        {
            get => (TViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (TViewModel)value;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            XamForms.ViewModelProperty.Sync<TViewModel>(this, ViewModelProperty);
        }
    }

    /// <summary>
    /// Pages are active between Appearing and Disappearing; other views while they are visible.
    /// </summary>
    public class ActivationForViewFetcher : IActivationForViewFetcher
    {
        public int GetAffinityForView(Type view) => typeof(VisualElement).IsAssignableFrom(view) ? 10 : 0;

        public IObservable<bool> GetActivationForView(IActivatableView view)
        {
            if (view is Page page)
            {
                return Observable.FromEventPattern(h => page.Appearing += h, h => page.Appearing -= h).Select(_ => true)
                    .Merge(Observable.FromEventPattern(h => page.Disappearing += h, h => page.Disappearing -= h).Select(_ => false))
                    .DistinctUntilChanged();
            }

            var element = (VisualElement)view;
            return Observable.FromEvent<System.ComponentModel.PropertyChangedEventHandler, System.ComponentModel.PropertyChangedEventArgs>(
                    h => (s, e) => h(e), h => element.PropertyChanged += h, h => element.PropertyChanged -= h)
                .Where(e => e.PropertyName == nameof(VisualElement.IsVisible))
                .Select(_ => element.IsVisible)
                .StartWith(element.IsVisible)
                .DistinctUntilChanged();
        }
    }
}
