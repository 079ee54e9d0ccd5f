/*
 * Stand-in for Syncfusion.XForms.Buttons' SfRadioButton and SfRadioGroup: a plain Xamarin.Forms
 * view with a text and a nullable checked state. A tap checks it; checking one button unchecks
 * the others of its SfRadioGroup (or of its parent with the same GroupKey), and every change of
 * state raises StateChanged.
 */
using System;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    public enum ToggleState
    {
        Checked,
        Unchecked,
        Indeterminate
    }

    public class StateChangedEventArgs : EventArgs
    {
        public StateChangedEventArgs(bool? isChecked)
        {
            IsChecked = isChecked;
        }

        public bool? IsChecked { get; }
    }

    public class SfRadioGroup : StackLayout
    {
    }

    public class SfRadioButton : ContentView
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(SfRadioButton), null,
                propertyChanged: (b, o, n) => ((SfRadioButton)b)._label.Text = (string)n);

        public static readonly BindableProperty IsCheckedProperty =
            BindableProperty.Create(nameof(IsChecked), typeof(bool?), typeof(SfRadioButton), false,
                BindingMode.TwoWay, propertyChanged: (b, o, n) => ((SfRadioButton)b).OnCheckedChanged((bool?)n));

        public static readonly BindableProperty GroupKeyProperty =
            BindableProperty.Create(nameof(GroupKey), typeof(string), typeof(SfRadioButton), null);

        private readonly Label _label = new Label();

        public SfRadioButton()
        {
            // Only the text label is shown, unlike Syncfusion's SfRadioButton, which also draws a
            // check circle for its state.
            Content = _label;
            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) =>
            {
                if (IsEnabled)
                {
                    IsChecked = true;
                }
            };
            GestureRecognizers.Add(tap);
        }

        public event EventHandler<StateChangedEventArgs> StateChanged;

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public bool? IsChecked
        {
            get => (bool?)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

        public string GroupKey
        {
            get => (string)GetValue(GroupKeyProperty);
            set => SetValue(GroupKeyProperty, value);
        }

        public ToggleState State => IsChecked == null ? ToggleState.Indeterminate : IsChecked.Value ? ToggleState.Checked : ToggleState.Unchecked;

        private void OnCheckedChanged(bool? isChecked)
        {
            if (isChecked == true && Parent is Layout<View> parent)
            {
                var grouped = parent is SfRadioGroup;
                foreach (var other in parent.Children.OfType<SfRadioButton>().Where(b => b != this && b.IsChecked == true))
                {
                    if (grouped || (GroupKey != null && other.GroupKey == GroupKey))
                    {
                        other.IsChecked = false;
                    }
                }
            }
            StateChanged?.Invoke(this, new StateChangedEventArgs(isChecked));
        }
    }
}
