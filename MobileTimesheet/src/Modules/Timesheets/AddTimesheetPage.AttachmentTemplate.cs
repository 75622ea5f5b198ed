/*
 * Builds the row template for the attachment list, where each attachment shows its file name
 * beside a trash button that asks the page's view model to delete that attachment.
 */
using MobileTimesheet.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileTimesheet.Modules.Timesheets
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddTimesheetPage : BaseContentPage<AddTimesheetViewModel>
    {
        private DataTemplate CreateAttachmentTemplate()
        {
            // The factory runs once per row, so every attachment gets its own grid and controls.
            return new DataTemplate(() =>
            {
                var grid = new Grid { Margin = new Thickness(0, 10) };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });

                var fileNameLabel = new Label();
                Grid.SetColumn(fileNameLabel, 0);
                fileNameLabel.SetBinding(Label.TextProperty, nameof(Attachment.FileName));
                grid.Children.Add(fileNameLabel);

                var deleteButton = new ImageButton
                {
                    BackgroundColor = Color.Transparent,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    Source = "trash.png"
                };
                Grid.SetColumn(deleteButton, 1);
                // A row's BindingContext is its Attachment, so the command is read from
                // StacklayoutAttachments' BindingContext instead.
                deleteButton.SetBinding(ImageButton.CommandProperty,
                    new Binding("BindingContext.DeleteAttachmentCommand", source: StacklayoutAttachments));
                // The path "." passes the row's Attachment as the parameter, telling the command
                // which item to delete.
                deleteButton.SetBinding(ImageButton.CommandParameterProperty, ".");
                grid.Children.Add(deleteButton);

                return grid;
            });
        }
    }
}
