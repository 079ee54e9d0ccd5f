/*
 * Lays out a bold title above a message in a padded StackLayout. Title and Message are copied into
 * their Labels by propertyChanged callbacks, while AlertType reruns UpdateColors, which looks its
 * colours up in the running application's resources. Colours are read only at construction and on
 * an AlertType change, so resources changed later show only after the next change.
 */
using Xamarin.Forms;

namespace TorbeRen.CustomControls
{
    /// <summary>
    /// A notice box with a title and a message. AlertType "Info", "Warning", "Error" or "Critical"
    /// picks the background from the app's notification colours.
    /// </summary>
    public class InlineAlert : ContentView
    {
        public static readonly BindableProperty AlertTypeProperty =
            BindableProperty.Create(nameof(AlertType), typeof(string), typeof(InlineAlert), "Info",
                propertyChanged: (b, o, n) => ((InlineAlert)b).UpdateColors());

        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(string), typeof(InlineAlert), null,
                propertyChanged: (b, o, n) => ((InlineAlert)b)._title.Text = (string)n);

        public static readonly BindableProperty MessageProperty =
            BindableProperty.Create(nameof(Message), typeof(string), typeof(InlineAlert), null,
                propertyChanged: (b, o, n) => ((InlineAlert)b)._message.Text = (string)n);

        private readonly Label _title = new Label { FontAttributes = FontAttributes.Bold, FontSize = 16 };
        private readonly Label _message = new Label { FontSize = 14 };
        private readonly StackLayout _box;

        public InlineAlert()
        {
            _box = new StackLayout { Padding = new Thickness(15), Spacing = 5, Children = { _title, _message } };
            Content = _box;
            // The AlertType callback does not fire for the default "Info", so colours are set here
            // once for the initial state.
            UpdateColors();
        }

        public string AlertType
        {
            get => (string)GetValue(AlertTypeProperty);
            set => SetValue(AlertTypeProperty, value);
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public string Message
        {
            get => (string)GetValue(MessageProperty);
            set => SetValue(MessageProperty, value);
        }

        private void UpdateColors()
        {
            string key;
            // Matching is exact and case-sensitive: "warning", null or any unknown value falls to
            // the info colour, and "Error" and "Critical" share one.
            switch (AlertType)
            {
                case "Warning":
                    key = "NotificationWarningBackgroundColor";
                    break;
                case "Error":
                case "Critical":
                    key = "NotificationCriticalBackgroundColor";
                    break;
                default:
                    key = "NotificationInfoBackgroundColor";
                    break;
            }
            _box.BackgroundColor = AppColor(key, Color.Gray);
            // Every alert type uses one text colour, white without the resource.
            _title.TextColor = _message.TextColor = AppColor("NotificationTextColor", Color.White);
        }

        /// <summary>
        /// Returns the fallback when there is no application, the key is missing or its value is
        /// not a Color.
        /// </summary>
        private static Color AppColor(string key, Color fallback) =>
            Application.Current != null && Application.Current.Resources.TryGetValue(key, out var value) && value is Color color ? color : fallback;
    }
}
