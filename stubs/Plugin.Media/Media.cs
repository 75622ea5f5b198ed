// Stand-in for Plugin.Media: picking a photo asks the device console for a file path (answered
// like any dialog); "cancel" picks nothing.
using System;
using System.IO;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public class PickMediaOptions
    {
    }

    public class MediaFile
    {
        public MediaFile(string path) => Path = path;

        public string Path { get; }

        public Stream GetStream() => File.OpenRead(Path);
    }

    public interface IMedia
    {
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; set; } = new DeviceMedia();

        private class DeviceMedia : IMedia
        {
            public async Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
            {
                var path = await DeviceDialogs.Ask("pick", "Pick a photo", "Path of the file to attach");
                return string.IsNullOrWhiteSpace(path) || string.Equals(path, "cancel", StringComparison.OrdinalIgnoreCase)
                    ? null
                    : new MediaFile(path.Trim());
            }
        }
    }
}
