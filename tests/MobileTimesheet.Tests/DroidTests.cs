/*
 * Drives the Android head without a screen. Tests launch the app, then read the native views the
 * renderers built for custom controls and check their colours, corner radii, strokes and padding.
 * Creating elements, finding renderers and changing properties all go through the main loop via On
 * and Do, as they would on a device. The file-saving service is called directly, without a launch.
 */
using System;
using System.ComponentModel;
using System.IO;
using Android.Graphics.Drawables;
using Android.Widget;
using MobileTimesheet.Controls;
using MobileTimesheet.Droid.Implementation;
using MobileTimesheet.Interfaces;
using MobileTimesheet.Modules.Profiles;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace MobileTimesheet.Tests
{
    public class DroidTests : AppTest
    {
        /// <summary>
        /// Renderers are looked up on the main loop, and T must match the native view the renderer
        /// creates.
        /// </summary>
        private static T Native<T>(VisualElement element) => (T)On(() => Platform.GetRenderer(element)).NativeView;

        [Fact]
        public void LaunchOnACleanDeviceShowsLoginWithItsPlatformServices()
        {
            Start();
            Assert.IsType<LoginPage>(Current);
            // The dependency service is expected to hand out the platform's own file manager.
            Assert.IsType<FileManager>(DependencyService.Get<IFileManager>());

            // Declining a required update closes the app through the platform.
            On(() => { DependencyService.Get<IApplicationMethod>().CloseApplication(); return 0; });
            // CloseApplication is expected to finish the main activity that Start created.
            Assert.True(Activity.IsFinished);
        }

        [Fact]
        public void GradientButtonGetsItsGradientAndCornersAndFollowsChanges()
        {
            Start();
            var button = On(() => new GradientButton { GradientColors = new[] { Color.Red, Color.Blue }, CornerRadius = 20 });
            var drawable = (GradientDrawable)Native<Android.Widget.Button>(button).Background;
            // Xamarin colours arrive as packed ARGB integers, so red and blue become 0xFFFF0000
            // and 0xFF0000FF.
            Assert.Equal(new[] { unchecked((int)0xFFFF0000), unchecked((int)0xFF0000FF) }, drawable.Colors);
            // Sizes reach the drawable multiplied by three, as the radius and stroke checks in
            // this file expect, so a corner radius of 20 becomes 60.
            Assert.Equal((GradientDrawable.Orientation.LeftRight, 60f), (drawable.GradientOrientation.Value, drawable.CornerRadius));

            Do(() => button.GradientColors = new[] { Color.White, Color.Black });
            Assert.Equal(unchecked((int)0xFFFFFFFF), ((GradientDrawable)Native<Android.Widget.Button>(button).Background).Colors[0]);
        }

        [Fact]
        public void ExtEntryAndEditorDrawTheirBackgroundBorderIconAndPadding()
        {
            Start();
            var activity = (Android.Content.Context)HeadlessPlatform.Activity;
            // Registers a 40 x 20 drawable under the name that the entry's Image refers to.
            activity.Resources.AddDrawable("ic_user", 40, 20);
            var entry = On(() => new ExtEntry { EntryBackgroundColor = Color.White, CornerRadius = 10, Image = "ic_user", ImageAlignment = ImageAlignment.Right, Padding = new Thickness(4) });
            var native = Native<EditText>(entry);
            var background = (GradientDrawable)native.Background;
            Assert.Equal(("#FFFFFFFF", 30f), (background.FillColor.ToString(), background.CornerRadius));
            // With ImageAlignment.Right the left compound slot stays empty and the icon goes in
            // slot 2, the right one.
            Assert.Null(native.CompoundDrawables[0]);
            // The icon is scaled into twice its size box (80 x 80), keeping its 2:1 ratio.
            Assert.Equal((80, 40), (((BitmapDrawable)native.CompoundDrawables[2]).Bitmap.Width, ((BitmapDrawable)native.CompoundDrawables[2]).Bitmap.Height));
            Assert.Equal(new[] { 48, 18, 48, 18 }, native.Padding);

            Do(() => { entry.BorderWidth = 2; entry.BorderColor = Color.Red; entry.EntryBackgroundColor = Color.Black; });
            // The background fetched earlier is changed in place, so a border width of 2 gives a
            // stroke of 6 and the fill follows the new colour.
            Assert.Equal((6, "#FFFF0000", "#FF000000"), (background.StrokeWidth, background.StrokeColor.ToString(), background.FillColor.ToString()));

            // The line colour does not paint over the rounded background and its border.
            var editor = On(() => new ExtEditor { BorderWidth = 1, BorderColor = Color.Blue, CornerRadius = 5, LineColor = Color.Red });
            var border = (GradientDrawable)Native<EditText>(editor).Background;
            Assert.Equal((3, "#FF0000FF", 15f), (border.StrokeWidth, border.StrokeColor.ToString(), border.CornerRadius));
            Assert.Null(border.ColorFilter);
            // An editor with no Padding set keeps zero native padding.
            Assert.Equal(new[] { 0, 0, 0, 0 }, Native<EditText>(editor).Padding);
            Do(() => editor.BorderWidth = 4);
            // A later BorderWidth of 4 becomes a stroke of 12 on that same drawable.
            Assert.Equal(12, border.StrokeWidth);
        }

        [Fact]
        public void FileManagerWritesTheBytesOrAnswersFalse()
        {
            var path = Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "receipt.bin");
            Directory.CreateDirectory(Xamarin.Essentials.FileSystem.AppDataDirectory);
            Assert.True(new FileManager().SaveFile(new byte[] { 1, 2, 3 }, path));
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(path));
            // The target's parent is the file written above, so the directory cannot exist and
            // SaveFile must answer false rather than throw.
            Assert.False(new FileManager().SaveFile(new byte[] { 1 }, Path.Combine(path, "missing", "x.bin")));
        }
    }
}
