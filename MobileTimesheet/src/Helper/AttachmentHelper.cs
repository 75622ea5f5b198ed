using System.IO;
using MobileTimesheet.Interfaces;
using MobileTimesheet.Models;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MobileTimesheet.Helper
{
    public static class AttachmentHelper
    {
        /// <summary>
        /// The offline attachments of a timesheet are kept under this key, on the edit, detail and
        /// submit pages alike.
        /// </summary>
        public static string AttachmentKey(Timesheet timesheet) =>
            "Attachment_" + timesheet.ProjectName + "_" + timesheet.ProjectCode + "_" + timesheet.TimesheetDate.Date.ToString("ddMMyyyhhmmss");

        /// <summary>
        /// Writes the file into the app's data folder through the platform's file manager and
        /// returns its path.
        /// </summary>
        public static string SaveFile(byte[] bytes, string fileName)
        {
            var folder = Path.Combine(FileSystem.AppDataDirectory, "Attachments");
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, Path.GetFileName(fileName));
            DependencyService.Get<IFileManager>().SaveFile(bytes, path);
            return path;
        }
    }
}
