/*
 * Wraps a single Entry whose text and placeholder are bound to this control's own bindable
 * properties, so values set on EditField reach the Entry and typed text flows back to Text.
 */
using Xamarin.Forms;

namespace TorbeRen.CustomControls
{
    /// <summary>
    /// A one-line text field with a placeholder; Text binds two-way to the field's text.
    /// </summary>
    public class EditField : ContentView
    {
        /// <summary>
        /// TwoWay is the default mode, so a binding on Text that names no mode still writes typed
        /// text back to its source.
        /// </summary>
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(EditField), null, BindingMode.TwoWay);

        public static readonly BindableProperty PlaceholderTextProperty =
            BindableProperty.Create(nameof(PlaceholderText), typeof(string), typeof(EditField), null);

        public EditField()
        {
            var entry = new Entry();
            entry.SetBinding(Entry.TextProperty, new Binding(nameof(Text), BindingMode.TwoWay, source: this));
            entry.SetBinding(Entry.PlaceholderProperty, new Binding(nameof(PlaceholderText), source: this));
            Content = entry;
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public string PlaceholderText
        {
            get => (string)GetValue(PlaceholderTextProperty);
            set => SetValue(PlaceholderTextProperty, value);
        }
    }
}
