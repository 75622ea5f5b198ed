/*
 * Draws the ExtEditor control on Android by replacing the native text field background with a
 * rounded GradientDrawable. The drawable's corner radius, fill colour, border and padding come
 * from the element's properties. OnElementChanged stores the element in _element and builds the
 * drawable when an element arrives with no previous one. OnElementPropertyChanged later changes
 * the fill colour and border on that same drawable. SetBorder converts BorderWidth from dip to
 * whole pixels before it sets the stroke.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using AndroidX.Core.Content;
using AndroidX.Core.Graphics;
using MobileTimesheet.Controls;
using MobileTimesheet.Droid.Helpers;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
/// <summary>
///  Custom editor renderer .
/// </summary>
[assembly: ExportRenderer(typeof(ExtEditor), typeof(MobileTimesheet.Droid.Renderers.ExtEditorRenderer))]
namespace MobileTimesheet.Droid.Renderers
{
    public class ExtEditorRenderer : EditorRenderer
    {
        private ExtEditor _element;

        public ExtEditorRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            var nativeControl = Control;

            if (e.PropertyName.Equals(nameof(ExtEditor.BackgroundColor)))
            {
                // Acts only while the background is still the GradientDrawable installed in
                // OnElementChanged; any other background is left alone.
                if (nativeControl.Background is GradientDrawable drawableNative) drawableNative.SetColor(_element.BackgroundColor.ToAndroid());
            }

            if (e.PropertyName.Equals(nameof(ExtEditor.BorderWidth)) || e.PropertyName.Equals(nameof(ExtEditor.BorderColor))) SetBorder();
        }


        private void SetBorder()
        {
            // Relies on OnElementChanged having installed a GradientDrawable as the background;
            // the null-conditional below covers only a null background.
            var drawableNative = (GradientDrawable)Control.Background;
            // The cast drops the fraction: 1.5 dip at density 2.0 is 3 px, but at density 1.5 it
            // is 2.25 and becomes 2 px.
            var borderWidthPx = (int)ViewHelper.GetPxFromDip(_element.BorderWidth, Context);

            drawableNative?.SetStroke(borderWidthPx, _element.BorderColor.ToAndroid());
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);
            _element = (ExtEditor)Element;

            // Styling is built only when an element arrives with no previous one; a replaced or
            // removed element leaves the native background as it is.
            if (e.OldElement != null || e.NewElement == null) return;

            var nativeControl = Control;

            nativeControl.CompoundDrawablePadding = 25;

            var gradientDrawable = new GradientDrawable();
            gradientDrawable.Mutate();
            gradientDrawable.SetCornerRadius(ViewHelper.GetPxFromDip(_element.CornerRadius, Context));
            gradientDrawable.SetColor(_element.BackgroundColor.ToAndroid());

            // The line colour tints the platform's own underline background before the rounded
            // one replaces it, so the background and border colours are not painted over.
            if (nativeControl.Background != null)
            {
                nativeControl.Background.SetColorFilter(BlendModeColorFilterCompat.
                    CreateBlendModeColorFilterCompat(_element.LineColor.ToAndroid(), BlendModeCompat.SrcAtop));
            }

            nativeControl.SetBackground(gradientDrawable);


            nativeControl.Gravity = GravityFlags.Top;
            // Padding is applied only when it is not all zero, and each side gets extra dip. For
            // example, Left 4 becomes 16 dip and Top 4 becomes 6 dip.
            if (_element.Padding != new Thickness())
            {
                nativeControl.SetPadding((int)ViewHelper.GetPxFromDip((float)_element.Padding.Left+ 12, Context),
                    (int)ViewHelper.GetPxFromDip((float)_element.Padding.Top+ 2, Context),
                    (int)ViewHelper.GetPxFromDip((float)_element.Padding.Right+ 12, Context),
                    (int)ViewHelper.GetPxFromDip((float)_element.Padding.Bottom+ 2, Context));
            }

            // Draws the first border on the new background, which has no stroke yet.
            SetBorder();

        }
    }
}
