/*
 * Draws the ExtEntry control on Android with a rounded GradientDrawable background, an optional
 * bitmap icon on the left or right, and padding taken from the element. OnElementChanged releases
 * the icons of a replaced element and then rebuilds the background, icon, gravity and padding for
 * the new element. OnElementPropertyChanged keeps the fill colour and border in step with later
 * property changes on the same drawable. GetDrawable looks up the icon by resource name and passes
 * it to ScaleBitmapAndKeepRatio, which fits the bitmap into a box twice the element's ImageWidth
 * by ImageHeight.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using AndroidX.Core.Content;
using AndroidX.Core.Graphics;
using MobileTimesheet.Controls;
using MobileTimesheet.Droid.Helpers;
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using EntryExtender = MobileTimesheet.Controls.ExtEntry;
/// <summary>
///  Custom entry renderer .
/// </summary>
[assembly: ExportRenderer(typeof(EntryExtender), typeof(MobileTimesheet.Droid.Renderers.ExtEntryRenderer))]
namespace MobileTimesheet.Droid.Renderers
{
    public class ExtEntryRenderer : EntryRenderer
    {
        private EntryExtender _element;
        /// <summary>
        /// At most one of these two icons is set for an element; both are disposed when the element
        /// is replaced.
        /// </summary>
        private BitmapDrawable _leftDrawable;

        private BitmapDrawable _rightDrawable;

        public ExtEntryRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            var nativeControl = Control;

            // Property names are compared without regard to case against the bindable property
            // names.
            if (e.PropertyName.Equals(EntryExtender.EntryBackgroundColorProperty.PropertyName,
                StringComparison.OrdinalIgnoreCase))
            {
                if (nativeControl.Background is GradientDrawable backgroundDrawable)
                    backgroundDrawable.SetColor(_element.EntryBackgroundColor.ToAndroid());
            }

            // Any property other than border width or border colour ends handling here.
            if (!e.PropertyName.Equals(EntryExtender.BorderWidthProperty.PropertyName,
                    StringComparison.OrdinalIgnoreCase)
                && !e.PropertyName.Equals(EntryExtender.BorderColorProperty.PropertyName,
                    StringComparison.OrdinalIgnoreCase)) return;

            // Relies on the GradientDrawable installed in OnElementChanged; the border width is
            // cut to whole pixels, e.g. 1.5 dip at density 2.0 gives 3 px.
            var drawableNative = (GradientDrawable)Control.Background;
            var borderWidthPx = (int)ViewHelper.GetPxFromDip(_element.BorderWidth, Context);

            drawableNative?.SetStroke(borderWidthPx, _element.BorderColor.ToAndroid());
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            _element = (EntryExtender)Element;

            // A replaced element frees its scaled icons before the new element builds its own.
            if (e.OldElement != null)
            {
                if (_leftDrawable != null)
                {
                    _leftDrawable.Dispose();
                    _leftDrawable = null;
                }

                if (_rightDrawable != null)
                {
                    _rightDrawable.Dispose();
                    _rightDrawable = null;
                }
            }

            // A detached element gets no setup.
            if (e.NewElement == null) return;

            var nativeControl = Control;

            // An icon is added only for a non-empty image name; any alignment other than Left or
            // Right adds none.
            if (!string.IsNullOrEmpty(_element.Image))
                switch (_element.ImageAlignment)
                {
                    case ImageAlignment.Left:
                        _leftDrawable = GetDrawable(_element.Image);
                        nativeControl.SetCompoundDrawablesWithIntrinsicBounds(_leftDrawable, null, null, null);
                        break;
                    case ImageAlignment.Right:
                        _rightDrawable = GetDrawable(_element.Image);
                        nativeControl.SetCompoundDrawablesWithIntrinsicBounds(null, null, _rightDrawable, null);
                        break;
                }

            nativeControl.CompoundDrawablePadding = 24;

            var gradientDrawable = new GradientDrawable();
            gradientDrawable.Mutate();
            gradientDrawable.SetCornerRadius(ViewHelper.GetPxFromDip(_element.CornerRadius, Context));
            gradientDrawable.SetColor(_element.EntryBackgroundColor.ToAndroid());


            // As in the editor, the line colour tints the platform's own underline background
            // before the rounded one replaces it.
            if (nativeControl.Background != null)
                nativeControl.Background.SetColorFilter(BlendModeColorFilterCompat
                    .CreateBlendModeColorFilterCompat(_element.LineColor.ToAndroid(), BlendModeCompat.SrcAtop));

            nativeControl.SetBackground(gradientDrawable);

            // Centred text is centred both ways; any other alignment is only centred vertically.
            nativeControl.Gravity =
                _element.HorizontalTextAlignment == TextAlignment.Center ? GravityFlags.Center : GravityFlags.CenterVertical;
            // Padding is always set, with extra dip added: zero padding still gives 12 dip left
            // and right and 2 dip top and bottom.
            nativeControl.SetPadding((int)ViewHelper.GetPxFromDip((float)_element.Padding.Left+12, Context),
                (int)ViewHelper.GetPxFromDip((float)_element.Padding.Top+2, Context),
                (int)ViewHelper.GetPxFromDip((float)_element.Padding.Right+12, Context),
                (int)ViewHelper.GetPxFromDip((float)_element.Padding.Bottom+2, Context));
        }

        private BitmapDrawable GetDrawable(string imageEntryImage)
        {
            // Without Resources no icon is built, and the caller then sets a null compound
            // drawable.
            if (Resources == null) return null;

            // The image name is looked up as a drawable resource in the app's own package.
            var resId = Resources.GetIdentifier(imageEntryImage,
                "drawable",
                Context?.PackageName);
            var drawable = ContextCompat.GetDrawable(Context, resId);
            // Requires the named resource to be a bitmap drawable, since the cast to
            // BitmapDrawable fails for other kinds.
            var bitmapDrawable = (BitmapDrawable)drawable;
            var bitmap = bitmapDrawable.Bitmap;

            // The box is twice the element size. For example, ImageHeight 20 and ImageWidth 30
            // give a 60 by 40 box, so a 100 by 100 bitmap is scaled by 0.4 to 40 by 40.
            return new BitmapDrawable(Resources,
                ScaleBitmapAndKeepRatio(bitmap, _element.ImageHeight * 2, _element.ImageWidth * 2));
        }

        private Bitmap ScaleBitmapAndKeepRatio(Bitmap targetBitmap, int reqHeightInPixels, int reqWidthInPixels)
        {
            var m = new Matrix();
            // ScaleToFit.Center scales by the smaller of the two width and height ratios, so the
            // aspect ratio is kept and the result fits inside the box.
            m.SetRectToRect(new RectF(0, 0, targetBitmap.Width, targetBitmap.Height),
                new RectF(0, 0, reqWidthInPixels, reqHeightInPixels), Matrix.ScaleToFit.Center);
            var scaledBitmap = Bitmap.CreateBitmap(targetBitmap, 0, 0,
                targetBitmap.Width, targetBitmap.Height, m, true);
            return scaledBitmap;
        }
    }
}
