/*
 * A coloured header view whose four bindable properties each copy their new value straight into
 * the inner controls through a propertyChanged callback: Title and Subtitle into two centred white
 * labels, HasSubtitle into the subtitle's visibility, and HeaderHeight into HeightRequest. The
 * constructor stacks the labels in a vertically centred StackLayout and takes the background from
 * the application's PrimaryColor resource.
 */
using Xamarin.Forms;

namespace TorbeRen.CustomControls
{
    /// <summary>
    /// The coloured bar at the top of a page with a title and, when HasSubtitle is set, a subtitle.
    /// </summary>
    public class RoundedHeaderBar : ContentView
    {
        /// <summary>
        /// Xamarin.Forms runs propertyChanged only when the value differs, so a Title left at its
        /// default null never touches the label.
        /// </summary>
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(string), typeof(RoundedHeaderBar), null,
                propertyChanged: (b, o, n) => ((RoundedHeaderBar)b)._title.Text = (string)n);

        public static readonly BindableProperty SubtitleProperty =
            BindableProperty.Create(nameof(Subtitle), typeof(string), typeof(RoundedHeaderBar), null,
                propertyChanged: (b, o, n) => ((RoundedHeaderBar)b)._subtitle.Text = (string)n);

        /// <summary>
        /// The default false matches the subtitle label's initial IsVisible, so setting Subtitle
        /// alone does not show it; HasSubtitle must also be set true.
        /// </summary>
        public static readonly BindableProperty HasSubtitleProperty =
            BindableProperty.Create(nameof(HasSubtitle), typeof(bool), typeof(RoundedHeaderBar), false,
                propertyChanged: (b, o, n) => ((RoundedHeaderBar)b)._subtitle.IsVisible = (bool)n);

        /// <summary>
        /// The 60.0 default equals the constructor's HeightRequest, and the callback fires only on
        /// a change, so setting HeaderHeight to 60 leaves HeightRequest alone; a direct
        /// HeightRequest assignment is not reflected back in HeaderHeight.
        /// </summary>
        public static readonly BindableProperty HeaderHeightProperty =
            BindableProperty.Create(nameof(HeaderHeight), typeof(double), typeof(RoundedHeaderBar), 60.0,
                propertyChanged: (b, o, n) => ((RoundedHeaderBar)b).HeightRequest = (double)n);

        private readonly Label _title = new Label { FontSize = 18, TextColor = Color.White, HorizontalTextAlignment = TextAlignment.Center };
        private readonly Label _subtitle = new Label { FontSize = 12, TextColor = Color.White, HorizontalTextAlignment = TextAlignment.Center, IsVisible = false };

        public RoundedHeaderBar()
        {
            HeightRequest = 60;
            // With no current application, no PrimaryColor resource, or a resource that is not a
            // Color, the bar is navy; the colour is read once, so a later change to the resource
            // does not reach a bar already built.
            BackgroundColor = Application.Current != null && Application.Current.Resources.TryGetValue("PrimaryColor", out var value) && value is Color color ? color : Color.Navy;
            // Spacing 0 keeps the labels touching; these are the same label instances the property
            // callbacks write to.
            Content = new StackLayout { VerticalOptions = LayoutOptions.Center, Spacing = 0, Children = { _title, _subtitle } };
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public string Subtitle
        {
            get => (string)GetValue(SubtitleProperty);
            set => SetValue(SubtitleProperty, value);
        }

        public bool HasSubtitle
        {
            get => (bool)GetValue(HasSubtitleProperty);
            set => SetValue(HasSubtitleProperty, value);
        }

        public double HeaderHeight
        {
            get => (double)GetValue(HeaderHeightProperty);
            set => SetValue(HeaderHeightProperty, value);
        }
    }
}
