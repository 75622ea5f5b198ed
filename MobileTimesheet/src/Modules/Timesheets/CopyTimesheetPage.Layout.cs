/*
 * Builds the Copy Timesheet page entirely in code: a title bar, a scrolling column with a hidden
 * status row, a two-column details grid, a training/meeting block and a save button.
 * InitializeComponent registers page-level styles first and then calls the Create helpers. Those
 * helpers look styles up through FindResource, which checks the page's own resources and then the
 * application's, so the registration has to come first. The helpers also assign the label and
 * picker fields that the rest of the class uses.
 */
using System.Reactive.Linq;
using MobileTimesheet.Commons;
using MobileTimesheet.Controls;
using ReactiveUI;
using ReactiveUI.XamForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static System.String;

namespace MobileTimesheet.Modules.Timesheets
{
    public partial class CopyTimesheetPage : BaseContentPage<CopyTimesheetViewModel> {
        /// <summary>
        /// These stay null until InitializeComponent has run, because each one is assigned inside
        /// one of its build helpers.
        /// </summary>
        private TitleView TitleView;
        private Label StatusLabel;
        private Label DateLabel;
        private Label ProjectLabel;
        private Label Approver1Label;
        private Label Approver2Label;
        private Label LocationLabel;
        private Label ActivityLabel;
        private Label ShiftLabel;
        private DatePicker DatePickerFrom;
        private DatePicker DatePickerTo;
        private StackLayout TrainingRootLayout;
        private Label TrainingDescriptionLabel;
        private GradientButton SaveButton;

        /// <summary>
        /// Resources are added before any control is built because every Create helper resolves
        /// page styles by key.
        /// </summary>
        private void InitializeComponent()
        {
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            NavigationPage.SetHasNavigationBar(this, false);

            AddPageResources();

            var rootLayout = new StackLayout { Spacing = 0 };

            TitleView = new TitleView();
            TitleView.SetValue(TitleView.TitleProperty, "Copy Timesheet");
            TitleView.SetValue(TitleView.HasBackButtonProperty, true);
            TitleView.SetValue(TitleView.ShowMenuButtonProperty, false);
            rootLayout.Children.Add(TitleView);

            var scrollView = new ScrollView { Padding = new Thickness(24, 12) };
            var contentLayout = new StackLayout { Spacing = 8 };

            contentLayout.Children.Add(CreateStatusGrid());
            contentLayout.Children.Add(CreateDetailsGrid());
            contentLayout.Children.Add(CreateTrainingLayout());
            contentLayout.Children.Add(new StackLayout());
            contentLayout.Children.Add(new StackLayout());

            SaveButton = new GradientButton
            {
                Margin = new Thickness(24, 8),
                IsEnabled = true,
                Style = (Style)FindResource("PrimaryButtonStyle")
            };
            SaveButton.SetValue(Button.TextProperty, "Create Drafts");
            contentLayout.Children.Add(SaveButton);

            scrollView.Content = contentLayout;
            rootLayout.Children.Add(scrollView);

            Content = rootLayout;
        }

        /// <summary>
        /// Order matters here: LimiterColor has to be added before VerticalLimiterStyle, whose
        /// setter reads it through FindResource. Sizes and fonts come from application resources
        /// and are resolved once, when each style is built.
        /// </summary>
        private void AddPageResources()
        {
            Resources.Add("LimiterColor", Color.FromHex("#260093E9"));

            Resources.Add("TitleLabelStyle", new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.FontSizeProperty, Value = FindResource("MediumSize") },
                    new Setter { Property = Label.TextColorProperty, Value = FindResource("TextColor") },
                    new Setter { Property = Label.FontFamilyProperty, Value = FindResource("SfProLight") },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center }
                }
            });

            // The negative margin pulls the red asterisk in against the title label next to it in
            // the horizontal stack.
            Resources.Add("RequiredLabelStyle", new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.TextColorProperty, Value = FindResource("RedColor") },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center },
                    new Setter { Property = View.MarginProperty, Value = new Thickness(-5) }
                }
            });

            // The Grid.Column setter puts every description label into the right-hand column, so
            // AddDetailRow only has to set the row.
            Resources.Add("DescriptionLabelStyle", new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.FontSizeProperty, Value = FindResource("MediumSize") },
                    new Setter { Property = Label.TextColorProperty, Value = Color.FromHex("#0093E9") },
                    new Setter { Property = Label.FontFamilyProperty, Value = FindResource("SfProBlack") },
                    new Setter { Property = Grid.ColumnProperty, Value = 1 },
                    new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.End },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center }
                }
            });

            // The column span of 2 makes each one-unit divider cross both the title and value
            // columns.
            Resources.Add("VerticalLimiterStyle", new Style(typeof(BoxView))
            {
                Setters =
                {
                    new Setter { Property = BoxView.ColorProperty, Value = FindResource("LimiterColor") },
                    new Setter { Property = Grid.ColumnSpanProperty, Value = 2 },
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 1d }
                }
            });

            Resources.Add("WhiteBackgroundGrid", new Style(typeof(Grid))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.White },
                    new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(24, 12) },
                    new Setter { Property = Grid.RowSpacingProperty, Value = 8d }
                }
            });

            // Added without a key, this style applies to every DatePicker on the page. It also
            // places each picker in column 1 and shows dates as day, full month name and year.
            Resources.Add(new Style(typeof(DatePicker))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent },
                    new Setter { Property = DatePicker.FontSizeProperty, Value = FindResource("SmallSize") },
                    new Setter { Property = DatePicker.TextColorProperty, Value = FindResource("AccentColor") },
                    new Setter { Property = DatePicker.FontFamilyProperty, Value = FindResource("SfProBlack") },
                    new Setter { Property = Grid.ColumnProperty, Value = 1 },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center },
                    new Setter { Property = DatePicker.FormatProperty, Value = "dd MMMM yyyy" }
                }
            });
        }

        private Grid CreateStatusGrid()
        {
            // The grid starts hidden, with its "Draft" text, until something else sets IsVisible.
            var statusGrid = new Grid
            {
                Padding = new Thickness(24, 0),
                IsVisible = false,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };

            statusGrid.Children.Add(new Label
            {
                Style = (Style)FindResource("TitleLabelStyle"),
                Text = "Status"
            });

            StatusLabel = new Label
            {
                FontFamily = (string)FindResource("SfProBlack"),
                FontSize = (double)FindResource("MediumSize"),
                HorizontalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.End,
                Text = "Draft",
                TextColor = Color.FromHex("#868B8E")
            };
            Grid.SetColumn(StatusLabel, 1);
            statusGrid.Children.Add(StatusLabel);

            return statusGrid;
        }

        private Grid CreateDetailsGrid()
        {
            // The 3* and 7* widths give the title column 30% and the value column 70% of the
            // grid's width.
            var detailsGrid = new Grid
            {
                Style = (Style)FindResource("WhiteBackgroundGrid"),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star) }
                }
            };

            // Even rows size to their content and odd rows are 1 unit high, which leaves room for
            // the dividers. With 17 rows, indices 0 to 16, rows 0 to 12 hold the seven detail
            // rows, row 14 holds "Copy To", row 15 its divider and row 16 "Until".
            for (var row = 0; row < 17; row++)
            {
                detailsGrid.RowDefinitions.Add(new RowDefinition
                {
                    Height = row % 2 == 0 ? GridLength.Auto : new GridLength(1)
                });
            }

            DateLabel = new Label();
            ProjectLabel = new Label();
            Approver1Label = new Label();
            Approver2Label = new Label();
            LocationLabel = new Label();
            ActivityLabel = new Label();
            ShiftLabel = new Label();

            // Each call also adds a divider at row + 1, so the rows passed in have to be even and
            // two apart; the Date row at 0, for example, gets its divider at 1.
            AddDetailRow(detailsGrid, 0, "Date", DateLabel);
            AddDetailRow(detailsGrid, 2, "Project", ProjectLabel);
            AddDetailRow(detailsGrid, 4, "Approver 1", Approver1Label);
            AddDetailRow(detailsGrid, 6, "Approver 2", Approver2Label);
            AddDetailRow(detailsGrid, 8, "Location", LocationLabel);
            AddDetailRow(detailsGrid, 10, "Activity", ActivityLabel);
            AddDetailRow(detailsGrid, 12, "Shift", ShiftLabel);

            DatePickerFrom = new DatePicker();
            AddRequiredDateRow(detailsGrid, 14, "Copy To", DatePickerFrom);
            // This divider is added separately because AddRequiredDateRow does not add one, and
            // "Until" is the last row, so it has none below it.
            AddLimiter(detailsGrid, 15);

            DatePickerTo = new DatePicker();
            AddRequiredDateRow(detailsGrid, 16, "Until", DatePickerTo);

            return detailsGrid;
        }

        /// <summary>
        /// The caller creates the description label and owns it; this method only places and styles
        /// it. The divider it adds always goes in the row below, so that row must exist in the
        /// grid.
        /// </summary>
        private void AddDetailRow(Grid grid, int row, string title, Label description)
        {
            var titleLabel = new Label
            {
                Style = (Style)FindResource("TitleLabelStyle"),
                Text = title
            };
            Grid.SetRow(titleLabel, row);
            grid.Children.Add(titleLabel);

            Grid.SetRow(description, row);
            description.Style = (Style)FindResource("DescriptionLabelStyle");
            grid.Children.Add(description);

            AddLimiter(grid, row + 1);
        }

        private void AddLimiter(Grid grid, int row)
        {
            var limiter = new BoxView();
            Grid.SetRow(limiter, row);
            limiter.Style = (Style)FindResource("VerticalLimiterStyle");
            grid.Children.Add(limiter);
        }

        /// <summary>
        /// The title and its red asterisk share one horizontal stack so they can sit together in
        /// column 0.
        /// </summary>
        private void AddRequiredDateRow(Grid grid, int row, string title, DatePicker picker)
        {
            var titleLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            Grid.SetRow(titleLayout, row);
            Grid.SetColumn(titleLayout, 0);
            titleLayout.Children.Add(new Label
            {
                Style = (Style)FindResource("TitleLabelStyle"),
                Text = title
            });
            titleLayout.Children.Add(new Label
            {
                Style = (Style)FindResource("RequiredLabelStyle"),
                Text = "*"
            });
            grid.Children.Add(titleLayout);

            Grid.SetRow(picker, row);
            Grid.SetColumn(picker, 1);
            // A value set locally takes precedence over a style setter, so this fixes the picker
            // size even if the implicit DatePicker style changes.
            picker.FontSize = (double)FindResource("SmallSize");
            grid.Children.Add(picker);
        }

        private StackLayout CreateTrainingLayout()
        {
            TrainingRootLayout = new StackLayout();

            // The font family set here overrides the one in TitleLabelStyle, because a local value
            // takes precedence over a style setter.
            TrainingRootLayout.Children.Add(new Label
            {
                Margin = new Thickness(24, 0),
                FontFamily = (string)FindResource("SfProHeavy"),
                Style = (Style)FindResource("TitleLabelStyle"),
                Text = "Training/Meeting"
            });

            var descriptionLayout = new StackLayout
            {
                Padding = new Thickness(24, 12),
                BackgroundColor = Color.White
            };
            descriptionLayout.Children.Add(new Label
            {
                Style = (Style)FindResource("TitleLabelStyle"),
                Text = "Training/Meeting Description"
            });

            // As with the heading above, the local FontFamily and TextColor override those in
            // TitleLabelStyle, while the style still supplies the size and vertical alignment.
            TrainingDescriptionLabel = new Label
            {
                FontFamily = (string)FindResource("SfProRegular"),
                Style = (Style)FindResource("TitleLabelStyle"),
                TextColor = Color.FromHex("#0093E9")
            };
            descriptionLayout.Children.Add(TrainingDescriptionLabel);

            TrainingRootLayout.Children.Add(descriptionLayout);

            return TrainingRootLayout;
        }

        /// <summary>
        /// Keys defined on the page take priority over application keys. If a key is found in
        /// neither, the method returns null, and a caller that casts that result to double will
        /// throw.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources.TryGetValue(key, out var value))
                return value;

            object applicationValue = null;
            // If there is no current application or it has no resources, applicationValue stays
            // null and is returned as is.
            Application.Current?.Resources?.TryGetValue(key, out applicationValue);
            // Sizes and fonts in App.xaml are OnPlatform values: the current platform's is used.
            if (applicationValue is OnPlatform<string> text) return (string)text;
            // OnPlatform values convert implicitly to the value for the running platform, so
            // callers get a plain double that they can cast directly.
            if (applicationValue is OnPlatform<double> size) return (double)size;
            return applicationValue;
        }
    }
}
