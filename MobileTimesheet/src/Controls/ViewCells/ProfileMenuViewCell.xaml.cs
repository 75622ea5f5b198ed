using Xamarin.Forms;

namespace MobileTimesheet.Controls.ViewCells
{
    /// <summary>
    /// Shows one ProfileMenuViewModel row of the profile.
    /// </summary>
    public partial class ProfileMenuViewCell : ContentView
    {
        public ProfileMenuViewCell()
        {
            InitializeComponent();
        }
    }
}
