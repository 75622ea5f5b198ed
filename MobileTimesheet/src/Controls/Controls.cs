/*
 * Custom Forms views whose look is set through bindable properties. They are a gradient button, an
 * entry and an editor with border, corner, underline and padding settings, and a check box drawn
 * as one of two images. ExtEntry swaps its background colour on focus and blur. ImageCheckbox
 * picks its image again whenever its state or either image changes. The other properties only
 * store values for a renderer to read.
 */
using Xamarin.Forms;

namespace MobileTimesheet.Controls
{
    /// <summary>
    /// A button drawn with a gradient of GradientColors (the Android renderer paints it).
    /// </summary>
    public class GradientButton : Button
    {
        /// <summary>
        /// No default is given, so GradientColors is null until set.
        /// </summary>
        public static readonly BindableProperty GradientColorsProperty =
            BindableProperty.Create(nameof(GradientColors), typeof(Color[]), typeof(GradientButton));

        public Color[] GradientColors
        {
            get => (Color[])GetValue(GradientColorsProperty);
            set => SetValue(GradientColorsProperty, value);
        }
    }

    /// <summary>
    /// An entry with its own background, border, corner radius, underline colour and an optional
    /// image on one side (the Android renderer draws them).
    /// </summary>
    public class ExtEntry : Entry
    {
        /// <summary>
        /// Transparent is the default for every colour here, and the focus handlers treat it as not
        /// set.
        /// </summary>
        public static readonly BindableProperty EntryBackgroundColorProperty =
            BindableProperty.Create(nameof(EntryBackgroundColor), typeof(Color), typeof(ExtEntry), Color.Transparent);

        /// <summary>
        /// The focus and blur colours are read only by the constructor's handlers, which copy them
        /// into EntryBackgroundColor.
        /// </summary>
        public static readonly BindableProperty FocusedEntryBackgroundColorProperty =
            BindableProperty.Create(nameof(FocusedEntryBackgroundColor), typeof(Color), typeof(ExtEntry), Color.Transparent);

        public static readonly BindableProperty UnfocusedEntryBackgroundColorProperty =
            BindableProperty.Create(nameof(UnfocusedEntryBackgroundColor), typeof(Color), typeof(ExtEntry), Color.Transparent);

        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(ExtEntry), Color.Transparent);

        public static readonly BindableProperty LineColorProperty =
            BindableProperty.Create(nameof(LineColor), typeof(Color), typeof(ExtEntry), Color.Transparent);

        /// <summary>
        /// BorderWidth is an int and CornerRadius a float, defaulting to 0 and 0f. The default must
        /// match the property type, or Create throws.
        /// </summary>
        public static readonly BindableProperty BorderWidthProperty =
            BindableProperty.Create(nameof(BorderWidth), typeof(int), typeof(ExtEntry), 0);

        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(float), typeof(ExtEntry), 0f);

        /// <summary>
        /// Image holds a string, not an ImageSource, unlike ImageCheckbox's images.
        /// </summary>
        public static readonly BindableProperty ImageProperty =
            BindableProperty.Create(nameof(Image), typeof(string), typeof(ExtEntry));

        /// <summary>
        /// The image sits on the left unless ImageAlignment says otherwise, and is 40 by 40 by
        /// default.
        /// </summary>
        public static readonly BindableProperty ImageAlignmentProperty =
            BindableProperty.Create(nameof(ImageAlignment), typeof(ImageAlignment), typeof(ExtEntry), ImageAlignment.Left);

        public static readonly BindableProperty ImageHeightProperty =
            BindableProperty.Create(nameof(ImageHeight), typeof(int), typeof(ExtEntry), 40);

        public static readonly BindableProperty ImageWidthProperty =
            BindableProperty.Create(nameof(ImageWidth), typeof(int), typeof(ExtEntry), 40);

        /// <summary>
        /// Defaults to a zero thickness on all sides.
        /// </summary>
        public static readonly BindableProperty PaddingProperty =
            BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(ExtEntry), default(Thickness));

        /// <summary>
        /// EntryBackgroundColor is the colour the view is drawn with. The focus handlers write into
        /// it, so a value set directly is replaced on the next focus change whenever a focus colour
        /// is set.
        /// </summary>
        public Color EntryBackgroundColor { get => (Color)GetValue(EntryBackgroundColorProperty); set => SetValue(EntryBackgroundColorProperty, value); }
        public Color FocusedEntryBackgroundColor { get => (Color)GetValue(FocusedEntryBackgroundColorProperty); set => SetValue(FocusedEntryBackgroundColorProperty, value); }
        public Color UnfocusedEntryBackgroundColor { get => (Color)GetValue(UnfocusedEntryBackgroundColorProperty); set => SetValue(UnfocusedEntryBackgroundColorProperty, value); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public Color LineColor { get => (Color)GetValue(LineColorProperty); set => SetValue(LineColorProperty, value); }
        public int BorderWidth { get => (int)GetValue(BorderWidthProperty); set => SetValue(BorderWidthProperty, value); }
        public float CornerRadius { get => (float)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
        public string Image { get => (string)GetValue(ImageProperty); set => SetValue(ImageProperty, value); }
        public ImageAlignment ImageAlignment { get => (ImageAlignment)GetValue(ImageAlignmentProperty); set => SetValue(ImageAlignmentProperty, value); }
        public int ImageHeight { get => (int)GetValue(ImageHeightProperty); set => SetValue(ImageHeightProperty, value); }
        public int ImageWidth { get => (int)GetValue(ImageWidthProperty); set => SetValue(ImageWidthProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }

        public ExtEntry()
        {
            // The background follows the focus when focus colours are set.
            Focused += (s, e) => { if (FocusedEntryBackgroundColor != Color.Transparent) EntryBackgroundColor = FocusedEntryBackgroundColor; };
            // Because Transparent means not set, a focus or blur colour of Transparent can't be
            // chosen, and the background then keeps what it had. For example, if only
            // FocusedEntryBackgroundColor is set, the focused colour stays after blur.
            Unfocused += (s, e) => { if (UnfocusedEntryBackgroundColor != Color.Transparent) EntryBackgroundColor = UnfocusedEntryBackgroundColor; };
        }
    }

    /// <summary>
    /// An editor with a border, corner radius, underline colour and padding (drawn by the Android
    /// renderer).
    /// </summary>
    public class ExtEditor : Editor
    {
        /// <summary>
        /// The editor keeps the same defaults as ExtEntry's matching properties: transparent
        /// colours, and zero width, radius and padding.
        /// </summary>
        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(ExtEditor), Color.Transparent);

        public static readonly BindableProperty LineColorProperty =
            BindableProperty.Create(nameof(LineColor), typeof(Color), typeof(ExtEditor), Color.Transparent);

        public static readonly BindableProperty BorderWidthProperty =
            BindableProperty.Create(nameof(BorderWidth), typeof(int), typeof(ExtEditor), 0);

        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(float), typeof(ExtEditor), 0f);

        public static readonly BindableProperty PaddingProperty =
            BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(ExtEditor), default(Thickness));

        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public Color LineColor { get => (Color)GetValue(LineColorProperty); set => SetValue(LineColorProperty, value); }
        public int BorderWidth { get => (int)GetValue(BorderWidthProperty); set => SetValue(BorderWidthProperty, value); }
        public float CornerRadius { get => (float)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
    }

    /// <summary>
    /// A check box drawn as one of two images; a tap flips IsChecked while it is enabled.
    /// </summary>
    public class ImageCheckbox : Image
    {
        /// <summary>
        /// TwoWay by default, so a tap that flips IsChecked also updates a bound source.
        /// </summary>
        public static readonly BindableProperty IsCheckedProperty =
            BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(ImageCheckbox), false, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((ImageCheckbox)bindable).UpdateImage());

        /// <summary>
        /// Forms runs propertyChanged only when a value really changes. While IsChecked stays at
        /// its false default, nothing is shown until OffImage is set, and that change then shows
        /// it.
        /// </summary>
        public static readonly BindableProperty OnImageProperty =
            BindableProperty.Create(nameof(OnImage), typeof(ImageSource), typeof(ImageCheckbox),
                propertyChanged: (bindable, oldValue, newValue) => ((ImageCheckbox)bindable).UpdateImage());

        public static readonly BindableProperty OffImageProperty =
            BindableProperty.Create(nameof(OffImage), typeof(ImageSource), typeof(ImageCheckbox),
                propertyChanged: (bindable, oldValue, newValue) => ((ImageCheckbox)bindable).UpdateImage());

        /// <summary>
        /// The wrappers go through GetValue and SetValue, so bindings, defaults and the change
        /// callbacks apply.
        /// </summary>
        public bool IsChecked { get => (bool)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }
        public ImageSource OnImage { get => (ImageSource)GetValue(OnImageProperty); set => SetValue(OnImageProperty, value); }
        public ImageSource OffImage { get => (ImageSource)GetValue(OffImageProperty); set => SetValue(OffImageProperty, value); }

        public ImageCheckbox()
        {
            // The command is made once here. Its canExecute reads IsEnabled each time it is asked,
            // not once at construction.
            GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => IsChecked = !IsChecked, () => IsEnabled) });
        }

        /// <summary>
        /// With no OnImage or OffImage set, the matching branch assigns null and the view shows no
        /// image.
        /// </summary>
        private void UpdateImage() => Source = IsChecked ? OnImage : OffImage;
    }
}
