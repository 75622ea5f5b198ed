/*
 * A reusable header bar whose bindable properties for title, back and menu buttons push each new
 * value into child controls: TitleLabel's text, the buttons' visibility and their commands. Each
 * property has a static change callback that casts the owning object to TitleView and writes to
 * one child, so the child always shows the last value set. Values flow one way, from these
 * properties into the children. The children must exist before any property is set.
 */
using System.Windows.Input;

using Xamarin.Forms;

namespace MobileTimesheet.Controls
{
    public partial class TitleView : ContentView
    {
        /// <summary>
        /// The default is null, and the callback copies each later value into TitleLabel.Text, so
        /// the label changes only through this property.
        /// </summary>
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(
                "Title",
                typeof(string),
                typeof(TitleView),
                default(string),
                propertyChanged: OnTitleChanged);

        static void OnTitleChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((TitleView)bindable).TitleLabel.Text = (string)newValue;
        }

        public string Title 
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        /// <summary>
        /// The default is false, and change callbacks fire only when a value actually differs, so
        /// setting false on a fresh view runs no callback and BackButton keeps the visibility it
        /// was built with.
        /// </summary>
        public static readonly BindableProperty HasBackButtonProperty = 
            BindableProperty.Create(
                "HasBackButton",
                typeof(bool),
                typeof(TitleView),
                false,
                propertyChanged: OnHasBackButtonChanged);

        static void OnHasBackButtonChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((TitleView)bindable).BackButton.IsVisible = (bool)newValue;
        }

        public bool HasBackButton
        {
            get => (bool)GetValue(HasBackButtonProperty);
            set => SetValue(HasBackButtonProperty, value);
        }

        /// <summary>
        /// Setting null, which is also the default, clears BackButton's command.
        /// </summary>
        public static readonly BindableProperty BackCommandProperty = 
            BindableProperty.Create(
                "BackCommand",
                typeof(ICommand),
                typeof(TitleView),
                default(ICommand),
                propertyChanged: OnBackCommandChanged);

        static void OnBackCommandChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((TitleView)bindable).BackButton.Command = (ICommand)newValue;
        }

        public ICommand BackCommand
        {
            get => (ICommand)GetValue(BackCommandProperty);
            set => SetValue(BackCommandProperty, value);
        }

        /// <summary>
        /// The same default-false rule as HasBackButton applies here to MenuButton's visibility.
        /// </summary>
        public static readonly BindableProperty ShowMenuButtonProperty = 
            BindableProperty.Create(
                "ShowMenuButton",
                typeof(bool),
                typeof(TitleView),
                false,
                propertyChanged: ShowMenuButtonChanged);
        
        static void ShowMenuButtonChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((TitleView)bindable).MenuButton.IsVisible = (bool)newValue;
        }

        public bool ShowMenuButton
        {
            get => (bool)GetValue(ShowMenuButtonProperty);
            set => SetValue(ShowMenuButtonProperty, value);
        }

        /// <summary>
        /// Setting null, which is also the default, clears MenuButton's command.
        /// </summary>
        public static readonly BindableProperty MenuCommandProperty = 
            BindableProperty.Create(
                "MenuCommand",
                typeof(ICommand),
                typeof(TitleView),
                default(ICommand),
                propertyChanged: OnMenuCommandChanged);

        static void OnMenuCommandChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((TitleView)bindable).MenuButton.Command = (ICommand)newValue;
        }

        public ICommand MenuCommand
        {
            get => (ICommand)GetValue(MenuCommandProperty);
            set => SetValue(MenuCommandProperty, value);
        }
        
        /// <summary>
        /// InitializeComponent builds the children that the change callbacks write to, so it must
        /// run before any of these properties is set.
        /// </summary>
        public TitleView()
        {
            InitializeComponent();
        }
    }
}
