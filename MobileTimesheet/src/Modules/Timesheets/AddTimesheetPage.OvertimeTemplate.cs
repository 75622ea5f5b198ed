/*
 * Builds in code the visual template for one overtime entry: a rounded, gray-bordered frame with
 * Edit and Delete buttons on the left and a grid of captions and values on the right. Each button
 * binds its visibility to a flag on the entry, its command to a command on the page's own
 * BindingContext, and its parameter to the entry itself, so that command receives the item that
 * was tapped. The labels come from small helpers that set the font, the alignment and the grid
 * cell. Styles are looked up first in the page's resources and then in the application's
 * resources.
 */
using MobileTimesheet.Controls;
using Xamarin.Forms;

namespace MobileTimesheet.Modules.Timesheets
{
    public partial class AddTimesheetPage : BaseContentPage<AddTimesheetViewModel>
    {
        /// <summary>
        /// Each call returns a new view tree. Bindings given without a source resolve against
        /// whatever BindingContext the frame gets.
        /// </summary>
        internal object LoadDataTemplate()
        {
            var editOTButton = new GradientButton
            {
                StyleId = "EditOTButton",
                Text = "Edit",
                Style = FindStyle("BlueSmallButtonStyle")
            };
            editOTButton.SetBinding(VisualElement.IsVisibleProperty, "IsEditVisible");
            // Setting source to this makes the path resolve against the page rather than the row's
            // context, so it reaches the command on the page's BindingContext.
            editOTButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.EditOTCommand", source: this));
            // The path "." binds the parameter to the whole BindingContext object, so the command
            // gets the entry itself and not one of its properties.
            editOTButton.SetBinding(Button.CommandParameterProperty, new Binding("."));

            var deleteOTButton = new GradientButton
            {
                StyleId = "DeleteOTButton",
                Text = "Delete",
                Style = FindStyle("RedSmallButtonStyle")
            };
            deleteOTButton.SetBinding(VisualElement.IsVisibleProperty, "IsDeleteVisible");
            // This follows the same page-sourced binding as Edit, so both commands live on the
            // page's BindingContext.
            deleteOTButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.DeleteOTCommand", source: this));
            deleteOTButton.SetBinding(Button.CommandParameterProperty, new Binding("."));

            var buttonsLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(0, 5, 10, 5),
                Children =
                {
                    editOTButton,
                    deleteOTButton
                }
            };
            // This goes in column 0 of the frame's inner grid, and the details grid fills columns
            // 1 and 2.
            Grid.SetRow(buttonsLayout, 0);
            Grid.SetColumn(buttonsLayout, 0);
            Grid.SetColumnSpan(buttonsLayout, 1);

            var otFromSpan = new Span();
            // The escaped colon lets the custom format print hours and minutes, so a value of
            // 18:30:00 shows as 18:30.
            otFromSpan.SetBinding(Span.TextProperty, new Binding("ActualOvertimeHoursFrom", stringFormat: @"{0:hh\:mm}"));

            var otToSpan = new Span();
            otToSpan.SetBinding(Span.TextProperty, new Binding("ActualOvertimeHoursTo", stringFormat: @"{0:hh\:mm}"));

            // This uses the overload without text because the label shows FormattedText instead.
            // Row 2, column 1 puts it beside the "OT Time" caption.
            var otTimeLabel = CreateItemLabel(2, 1);
            otTimeLabel.FormattedText = new FormattedString
            {
                Spans =
                {
                    otFromSpan,
                    new Span
                    {
                        Text = " - "
                    },
                    otToSpan
                }
            };

            // Column 0 holds the captions and column 1 holds the values. Every row is auto-sized
            // to fit its content.
            var detailsGrid = new Grid
            {
                Margin = new Thickness(5, 2, 0, 2),
                RowDefinitions =
                {
                    new RowDefinition{ Height = GridLength.Auto},
                    new RowDefinition{ Height = GridLength.Auto},
                    new RowDefinition{ Height = GridLength.Auto},
                    new RowDefinition{ Height = GridLength.Auto},
                    new RowDefinition{ Height = GridLength.Auto}
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = GridLength.Auto },
                    new ColumnDefinition{ Width = GridLength.Auto },
                },
                Children =
                {
                    CreateItemLabel(0, 0, "OT Type"),
                    CreateBoundItemLabel(0, 1, "OvertimeTypeName"),
                    CreateItemLabel(1, 0, "Description"),
                    CreateBoundItemLabel(1, 1, "OvertimeDescription"),
                    CreateItemLabel(2, 0, "OT Time"),
                    otTimeLabel,
                    CreateItemLabel(3, 0, "OT Hours"),
                    CreateBoundItemLabel(3, 1, "TotalActualOvertimeHours")
                }
            };
            Grid.SetRow(detailsGrid, 0);
            Grid.SetColumn(detailsGrid, 1);
            // A span of 2 also covers the star-sized third column, so the details can take the
            // width the buttons leave.
            Grid.SetColumnSpan(detailsGrid, 2);

            var frame = new Frame
            {
                BorderColor = Color.Gray,
                CornerRadius = 10f,
                Padding = new Thickness(10, 0, 0, 0),
                Content = new Grid
                {
                    Margin = new Thickness(0, 5, 0, 0),
                    RowDefinitions =
                    {
                        new RowDefinition{ Height = GridLength.Auto},
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition{ Width = GridLength.Auto },
                        new ColumnDefinition{ Width = GridLength.Auto },
                        new ColumnDefinition{ Width = GridLength.Star },
                    },
                    Children =
                    {
                        buttonsLayout,
                        detailsGrid
                    }
                }
            };
            // The frame's background follows the entry's BackGroundColor property.
            frame.SetBinding(VisualElement.BackgroundColorProperty, "BackGroundColor");

            return frame;
        }

        /// <summary>
        /// This is the base factory that the other two helpers build on, so font, alignment and
        /// style are set in this one place.
        /// </summary>
        private Label CreateItemLabel(int row, int column)
        {
            var label = new Label
            {
                VerticalOptions = LayoutOptions.Start,
                FontSize = 10,
                Style = FindStyle("ItemLabelStyle")
            };
            Grid.SetRow(label, row);
            Grid.SetColumn(label, column);
            return label;
        }

        private Label CreateItemLabel(int row, int column, string text)
        {
            var label = CreateItemLabel(row, column);
            label.Text = text;
            return label;
        }

        private Label CreateBoundItemLabel(int row, int column, string path)
        {
            var label = CreateItemLabel(row, column);
            // The path resolves against the BindingContext the label inherits.
            label.SetBinding(Label.TextProperty, path);
            return label;
        }

        /// <summary>
        /// Page resources take precedence over application resources. The method returns null when
        /// the key is missing or the value is not a Style.
        /// </summary>
        private Style FindStyle(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value as Style;

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as Style;

            return null;
        }
    }
}
