/*
 * Builds the visual template for one overtime entry in a list: a rounded, gray-bordered card whose
 * background colour and field values come from data bindings. CreateOvertimeItemTemplate assembles
 * the card, a label grid of caption/value pairs (type, description, time range, hours), inside an
 * outer grid. CreateItemLabel places and sizes each label and gets its style from
 * GetItemLabelStyle, which looks in the page's resources before the application's.
 */
using MobileTimesheet.Controls;
using System;
using Xamarin.Forms;

namespace MobileTimesheet.Modules.Timesheets
{
    public partial class DetailTimesheetPage : BaseContentPage<DetailTimesheetViewModel>
    {
        private DataTemplate CreateOvertimeItemTemplate()
        {
            // The factory runs each time a visual is needed, so every list item gets its own
            // independent tree of controls.
            return new DataTemplate(() =>
            {
                var frame = new Frame
                {
                    BorderColor = Color.Gray,
                    CornerRadius = 10,
                    Padding = new Thickness(10, 0, 0, 0)
                };
                // Bindings given only a path resolve against the item's BindingContext, so each
                // card takes its colour and texts from its own row object.
                frame.SetBinding(VisualElement.BackgroundColorProperty, "BackGroundColor");

                var container = new Grid { Margin = new Thickness(0, 5, 0, 0) };
                container.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                container.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                container.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var details = new Grid { Margin = new Thickness(5, 2, 0, 2) };
                Grid.SetRow(details, 0);
                Grid.SetColumn(details, 0);
                // Spanning both outer columns lets the details grid use the card's full width.
                Grid.SetColumnSpan(details, 2);
                for (int i = 0; i < 5; i++)
                {
                    details.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                }
                // Auto keeps the caption column as wide as its longest caption; Star gives the
                // value column the rest of the row.
                details.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                details.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                details.Children.Add(CreateItemLabel(0, 0, "OT Type"));

                var typeLabel = CreateItemLabel(0, 1);
                typeLabel.SetBinding(Label.TextProperty, "OvertimeTypeName");
                details.Children.Add(typeLabel);

                details.Children.Add(CreateItemLabel(1, 0, "Description"));

                var descriptionLabel = CreateItemLabel(1, 1);
                descriptionLabel.SetBinding(Label.TextProperty, "OvertimeDescription");
                details.Children.Add(descriptionLabel);

                details.Children.Add(CreateItemLabel(2, 0, "OT Time"));

                var timeLabel = CreateItemLabel(2, 1);
                // Each end of the range has its own formatted span; if the bound values are
                // TimeSpans of 18:00 and 20:30, the label reads "18:00 - 20:30".
                var fromSpan = new Span();
                fromSpan.SetBinding(Span.TextProperty, new Binding("ActualOvertimeHoursFrom", stringFormat: "{0:hh\\:mm}"));
                var toSpan = new Span();
                toSpan.SetBinding(Span.TextProperty, new Binding("ActualOvertimeHoursTo", stringFormat: "{0:hh\\:mm}"));
                var formattedTime = new FormattedString();
                formattedTime.Spans.Add(fromSpan);
                formattedTime.Spans.Add(new Span { Text = " - " });
                formattedTime.Spans.Add(toSpan);
                timeLabel.FormattedText = formattedTime;
                details.Children.Add(timeLabel);

                details.Children.Add(CreateItemLabel(3, 0, "OT Hours"));

                var hoursLabel = CreateItemLabel(3, 1);
                hoursLabel.SetBinding(Label.TextProperty, "TotalActualOvertimeHours");
                details.Children.Add(hoursLabel);

                container.Children.Add(details);
                frame.Content = container;
                return frame;
            });
        }

        private Label CreateItemLabel(int row, int column, string text = null)
        {
            var label = new Label
            {
                VerticalOptions = LayoutOptions.Start,
                FontSize = 10,
                Style = GetItemLabelStyle()
            };
            Grid.SetRow(label, row);
            Grid.SetColumn(label, column);
            // Value labels are called without text so that a binding can fill them in later.
            if (text != null)
            {
                label.Text = text;
            }
            return label;
        }

        private Style GetItemLabelStyle()
        {
            // A page-level style overrides the application one; if the page's resource is not a
            // Style, `as` returns null and the application resources are not tried.
            if (Resources != null && Resources.TryGetValue("ItemLabelStyle", out var pageStyle))
            {
                return pageStyle as Style;
            }
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue("ItemLabelStyle", out var appStyle))
            {
                return appStyle as Style;
            }
            return null;
        }
    }
}
