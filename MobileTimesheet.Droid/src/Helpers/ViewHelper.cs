using Android.Content;
using Android.Util;

namespace MobileTimesheet.Droid.Helpers
{
    /// <summary>
    ///     View helpers class.
    /// </summary>
    public static class ViewHelper
    {
        /// ****************************************************************
        /// <summary>
        ///     Gets the px from dip.
        /// </summary>
        /// <param name="dip">The dip.</param>
        /// <param name="context">The context.</param>
        /// <returns>Convert Dip to to Pixel.</returns>
        /// ****************************************************************
        public static float GetPxFromDip(float dip, Context context)
        {
            // Scales by the display density, so 10 dip becomes 10 px at mdpi (1.0) and 30 px at
            // xxhdpi (3.0).
            return TypedValue.ApplyDimension(ComplexUnitType.Dip, dip, context.Resources.DisplayMetrics);
        }
    }
}
