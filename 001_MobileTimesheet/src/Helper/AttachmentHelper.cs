using System.IO;
using MobileTimesheet.Interfaces;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MobileTimesheet.Helper
{
    public static class AttachmentHelper
    {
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
