namespace MobileTimesheet.Modules.Timesheets
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    /// <summary>
    /// Copy timesheet page.
    /// </summary>
    public partial class CopyTimesheetPage : BaseContentPage<CopyTimesheetViewModel>
    {
    }
}
