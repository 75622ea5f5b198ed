/*
 * Draws GradientButton on Android as a left-to-right colour gradient with rounded corners.
 * OnElementChanged and changes to GradientColors both call SetGradientBackground, which builds a
 * new GradientDrawable and sets it as the button background. Only one drawable is held in
 * _drawable at a time; DisposeAll releases it before each replacement and when the renderer is
 * disposed.
 */
using Android.Content;
using Android.Graphics.Drawables;
using MobileTimesheet.Controls;
using MobileTimesheet.Droid.Helpers;
using System;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
/// <summary>
///  Custom button renderer.
/// </summary>
[assembly: ExportRenderer(typeof(GradientButton), typeof(MobileTimesheet.Droid.Renderers.GradientButtonRenderer))]
namespace MobileTimesheet.Droid.Renderers
{
    public class GradientButtonRenderer : Xamarin.Forms.Platform.Android.FastRenderers.ButtonRenderer
    {
        private GradientDrawable _drawable;

        public GradientButtonRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement == null) return;

            // When one element replaces another, the old gradient is released before the new one
            // is built.
            if (e.OldElement != null)
                DisposeAll();

            SetGradientBackground((GradientButton)e.NewElement);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName.Equals(nameof(GradientButton.GradientColors), StringComparison.Ordinal)) SetGradientBackground((GradientButton)Element);
        }

        private void SetGradientBackground(GradientButton gradientButton)
        {
            // A null or empty colour array leaves the background as it is, including a gradient
            // already set.
            if (gradientButton.GradientColors == null || gradientButton.GradientColors.Length == 0) return;


            // Each Forms colour becomes a packed ARGB int. The drawable spreads them evenly, so
            // two colours run from the left edge to the right edge.
            var nativeColors = gradientButton.GradientColors.Select(x => (int)x.ToAndroid()).ToArray();

            // The earlier drawable is released before it is replaced; DisposeAll releases the last
            // one.
            DisposeAll();
            _drawable = new GradientDrawable(GradientDrawable.Orientation.LeftRight, nativeColors);

            // Uses the Button's CornerRadius in dip, converted to pixels.
            _drawable.SetCornerRadius(ViewHelper.GetPxFromDip(Element.CornerRadius, Context));
            Control.SetBackground(_drawable);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // Managed disposal also releases the gradient drawable.
            if (disposing) DisposeAll();
        }

        private void DisposeAll()
        {
            _drawable?.Dispose();
            _drawable = null;
        }
    }
}
