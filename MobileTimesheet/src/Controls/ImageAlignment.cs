/*
 * Two-value enum choosing whether an image sits left or right.
 */
namespace MobileTimesheet.Controls
{
    public enum ImageAlignment
    {
        Left,
        Right
    }
}
