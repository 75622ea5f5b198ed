/*
 * Builds a popup that lists five timesheet statuses, each label coloured by the Timesheet model's
 * own TimesheetColor. Its Close button pops the popup.
 */
using MobileTimesheet.Models;
using MobileTimesheet.Models.Enums;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace MobileTimesheet.Controls
{
    /// <summary>
    /// The legend of the status colours that timesheets carry on the calendar and in lists.
    /// </summary>
    public class LegendPopupPage : PopupPage
    {
        public LegendPopupPage()
        {
            var legend = new StackLayout { Padding = 24, BackgroundColor = Color.White, VerticalOptions = LayoutOptions.Center };
            legend.Children.Add(new Label { Text = "Legend", FontAttributes = FontAttributes.Bold });
            foreach (var (status, text) in new[]
            {
                (TimesheetStatus.Draft, "Draft"),
                (TimesheetStatus.Submitted, "Submitted / pending approval"),
                (TimesheetStatus.Approved, "Approved"),
                (TimesheetStatus.Rejected, "Rejected"),
                (TimesheetStatus.Cancelled, "Cancelled")
            })
            {
                // A Timesheet holding only this Status is made just to read TimesheetColor, so the
                // legend reuses the model's colour rather than keeping a second table.
                // Color.FromHex parses the hex string it returns.
                var color = new Timesheet { Status = status }.TimesheetColor;
                legend.Children.Add(new Label { Text = text, TextColor = Color.FromHex(color) });
            }

            var close = new Button { Text = "Close" };
            close.Clicked += async (s, e) => await Navigation.PopPopupAsync();
            legend.Children.Add(close);
            Content = legend;
        }
    }
}
