namespace MobileTimesheet.Controls.ViewCells
{
    /// <summary>
    /// One row of the profile: a caption and its value.
    /// </summary>
    public class ProfileMenuViewModel
    {
        public ProfileMenuViewModel(string title, string value)
        {
            Title = title;
            Value = value;
        }

        public string Title { get; }

        public string Value { get; }
    }
}
