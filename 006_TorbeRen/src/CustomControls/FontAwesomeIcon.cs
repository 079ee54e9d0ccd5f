/*
 * Shows a glyph in a single Label and makes the whole view tappable. The three bindable properties
 * push their new values into that Label from propertyChanged callbacks, and a TapGestureRecognizer
 * on the view raises IconTapped.
 */
using Xamarin.Forms;

namespace TorbeRen.CustomControls
{
    /// <summary>
    /// One Font Awesome glyph that can be tapped, used for menu and toolbar icons. A tap raises
    /// IconTapped only while the icon is enabled.
    /// </summary>
    public class FontAwesomeIcon : ContentView
    {
        public delegate void IconTappedDelegate(FontAwesomeIcon icon);

        public event IconTappedDelegate IconTapped;

        public static readonly BindableProperty IconUnicodeProperty =
            BindableProperty.Create(nameof(IconUnicode), typeof(string), typeof(FontAwesomeIcon), null,
                propertyChanged: (b, o, n) => ((FontAwesomeIcon)b)._glyph.Text = (string)n);

        public static readonly BindableProperty IconColorProperty =
            BindableProperty.Create(nameof(IconColor), typeof(Color), typeof(FontAwesomeIcon), Color.Default,
                propertyChanged: (b, o, n) => ((FontAwesomeIcon)b)._glyph.TextColor = (Color)n);

        /// <summary>
        /// Callbacks run only when the value changes, so an unset IconSize never reaches the Label;
        /// its own FontSize of 24 keeps the two in step.
        /// </summary>
        public static readonly BindableProperty IconSizeProperty =
            BindableProperty.Create(nameof(IconSize), typeof(double), typeof(FontAwesomeIcon), 24.0,
                propertyChanged: (b, o, n) => ((FontAwesomeIcon)b)._glyph.FontSize = (double)n);

        private readonly Label _glyph = new Label
        {
            FontSize = 24,
            HorizontalTextAlignment = TextAlignment.Center,
            VerticalTextAlignment = TextAlignment.Center,
            FontFamily = Device.RuntimePlatform == Device.Android ? "FontAwesomeProSolid.otf#FontAwesomeProSolid" : "FontAwesomeProSolid"
        };

        public FontAwesomeIcon()
        {
            Content = _glyph;
            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) =>
            {
                // IsEnabled is read at tap time, so disabling the icon silences taps without
                // removing the recognizer.
                if (IsEnabled)
                {
                    // With no subscriber nothing is raised; handlers receive this icon.
                    IconTapped?.Invoke(this);
                }
            };
            GestureRecognizers.Add(tap);
        }

        public string IconUnicode
        {
            get => (string)GetValue(IconUnicodeProperty);
            set => SetValue(IconUnicodeProperty, value);
        }

        public Color IconColor
        {
            get => (Color)GetValue(IconColorProperty);
            set => SetValue(IconColorProperty, value);
        }

        public double IconSize
        {
            get => (double)GetValue(IconSizeProperty);
            set => SetValue(IconSizeProperty, value);
        }
    }
}
