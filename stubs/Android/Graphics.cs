// Stand-in for the Android types the renderers use: the context and its resources, display
// density, colours, drawables, bitmaps and the native text views. They do no drawing; they
// record what is set on them, so a renderer's result can be read back.
using System;
using System.Collections.Generic;
using System.IO;

namespace Android.Runtime
{
    /// <summary>
    /// Resources numbers drawables from one base id in the order AddDrawable adds them, and
    /// GetIdentifier gives the same id back by name: the first image added gets 0x7f080000 + 1
    /// there and 0x7f080001 + 0 here. ContextCompat.GetDrawable turns that id into a
    /// BitmapDrawable, or a NotFoundException when it is unknown. The drawable, text view and
    /// matrix types only store what is set on them, so it can be printed back. UpdateIdValues does
    /// nothing here.
    /// </summary>
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.Util
{
    public enum ComplexUnitType
    {
        Px,
        Dip
    }

    /// <summary>
    /// The density is fixed at 3 here, where Android's reflects the device.
    /// </summary>
    public class DisplayMetrics
    {
        /// <summary>xxhdpi, the density of the stand-in screen.</summary>
        public float Density { get; set; } = 3f;
    }

    public static class TypedValue
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics) =>
            unit == ComplexUnitType.Dip ? value * metrics.Density : value;
    }
}

namespace Android.Content.Res
{
    /// <summary>The app's resources: the display and the drawables the package holds.</summary>
    public class Resources
    {
        private readonly List<string> _drawables = new List<string>();

        public Util.DisplayMetrics DisplayMetrics { get; } = new Util.DisplayMetrics();

        public Dictionary<int, Graphics.Bitmap> Bitmaps { get; } = new Dictionary<int, Graphics.Bitmap>();

        /// <summary>Puts an image into the package's drawable folder.</summary>
        public int AddDrawable(string name, int width, int height)
        {
            _drawables.Add(name);
            var id = 0x7f080000 + _drawables.Count;
            Bitmaps[id] = new Graphics.Bitmap(width, height);
            return id;
        }

        /// <summary>
        /// Only the drawable type is looked up here; any other type gives 0, where Android also
        /// finds other resource types.
        /// </summary>
        public int GetIdentifier(string name, string defType, string defPackage) =>
            defType == "drawable" && _drawables.Contains(name) ? 0x7f080001 + _drawables.IndexOf(name) : 0;
    }
}

namespace Android.Content
{
    public class Context
    {
        public Res.Resources Resources { get; } = new Res.Resources();

        /// <summary>
        /// A fixed name here, where Android returns the installed app's package name.
        /// </summary>
        public string PackageName => "com.mobiletimesheet.droid";
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int argb) => Argb = argb;

        public int Argb { get; }

        public static implicit operator int(Color color) => color.Argb;

        public override string ToString() => "#" + ((uint)Argb).ToString("X8");
    }

    public class Bitmap : IDisposable
    {
        public Bitmap(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }

        /// <summary>The part of the source drawn through the matrix.</summary>
        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix matrix, bool filter) =>
            new Bitmap((int)Math.Round(width * matrix.ScaleX), (int)Math.Round(height * matrix.ScaleY));

        public void Dispose()
        {
        }
    }

    public class RectF
    {
        public RectF(float left, float top, float right, float bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public float Left { get; }
        public float Top { get; }
        public float Right { get; }
        public float Bottom { get; }
        public float Width => Right - Left;
        public float Height => Bottom - Top;
    }

    public class Matrix
    {
        public enum ScaleToFit
        {
            Fill,
            Center
        }

        public float ScaleX { get; private set; } = 1;
        public float ScaleY { get; private set; } = 1;

        public bool SetRectToRect(RectF source, RectF destination, ScaleToFit fit)
        {
            ScaleX = destination.Width / source.Width;
            ScaleY = destination.Height / source.Height;
            // Android's Center also moves the result into the middle of the destination; only the
            // scale is kept here.
            if (fit == ScaleToFit.Center)
            {
                // The ratio is kept: the smaller scale fits both sides.
                ScaleX = ScaleY = Math.Min(ScaleX, ScaleY);
            }

            return true;
        }
    }

    public class ColorFilter
    {
        public ColorFilter(int color, string mode)
        {
            Color = color;
            Mode = mode;
        }

        public int Color { get; }
        public string Mode { get; }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : IDisposable
    {
        public ColorFilter ColorFilter { get; private set; }

        public void SetColorFilter(ColorFilter colorFilter) => ColorFilter = colorFilter;

        public Drawable Mutate() => this;

        public void Dispose()
        {
        }
    }

    public class GradientDrawable : Drawable
    {
        public enum Orientation
        {
            TopBottom,
            LeftRight
        }

        public GradientDrawable()
        {
        }

        public GradientDrawable(Orientation orientation, int[] colors)
        {
            GradientOrientation = orientation;
            Colors = colors;
        }

        public Orientation? GradientOrientation { get; }
        public int[] Colors { get; }
        public float CornerRadius { get; private set; }
        public Color? FillColor { get; private set; }
        public int StrokeWidth { get; private set; }
        public Color? StrokeColor { get; private set; }

        public void SetCornerRadius(float radius) => CornerRadius = radius;

        public void SetColor(Color color) => FillColor = color;

        public void SetStroke(int width, Color color)
        {
            StrokeWidth = width;
            StrokeColor = color;
        }
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Content.Res.Resources resources, Bitmap bitmap) => Bitmap = bitmap;

        public Bitmap Bitmap { get; }
    }
}

namespace Android.Views
{
    [Flags]
    public enum GravityFlags
    {
        Top = 48,
        CenterVertical = 16,
        Center = 17
    }
}

namespace Android.Widget
{
    using Android.Graphics.Drawables;

    /// <summary>A native text view; what is set on it is kept.</summary>
    public class TextView
    {
        public Drawable Background { get; private set; }
        public Drawable[] CompoundDrawables { get; private set; } = new Drawable[4];
        public int CompoundDrawablePadding { get; set; }
        public Views.GravityFlags Gravity { get; set; }
        public int[] Padding { get; private set; } = new int[4];

        public void SetBackground(Drawable background) => Background = background;

        public void SetPadding(int left, int top, int right, int bottom) => Padding = new[] { left, top, right, bottom };

        public void SetCompoundDrawablesWithIntrinsicBounds(Drawable left, Drawable top, Drawable right, Drawable bottom) =>
            CompoundDrawables = new[] { left, top, right, bottom };
    }

    public class EditText : TextView
    {
    }

    public class Button : TextView
    {
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static Android.Graphics.Drawables.Drawable GetDrawable(Android.Content.Context context, int id) =>
            context.Resources.Bitmaps.TryGetValue(id, out var bitmap)
                ? new Android.Graphics.Drawables.BitmapDrawable(context.Resources, bitmap)
                : throw new Android.Content.Res.NotFoundException($"Resource ID #0x{id:x}");
    }
}

namespace Android.Content.Res
{
    public class NotFoundException : Exception
    {
        public NotFoundException(string message) : base(message)
        {
        }
    }
}

namespace AndroidX.Core.Graphics
{
    public enum BlendModeCompat
    {
        SrcAtop
    }

    public static class BlendModeColorFilterCompat
    {
        public static Android.Graphics.ColorFilter CreateBlendModeColorFilterCompat(int color, BlendModeCompat mode) =>
            new Android.Graphics.ColorFilter(color, mode.ToString());
    }
}

namespace Java.IO
{
    /// <summary>Writes a real file.</summary>
    public class FileOutputStream : IDisposable
    {
        private readonly FileStream _stream;

        public FileOutputStream(string path) => _stream = new FileStream(path, FileMode.Create);

        public void Write(byte[] buffer) => _stream.Write(buffer, 0, buffer.Length);

        public void Dispose() => _stream.Dispose();
    }
}
