/*
 * Stand-in for Syncfusion.XForms.Buttons' SfSegmentedControl: a row of plain Xamarin.Forms
 * buttons, one per item of ItemsSource. Tapping one selects its index and raises
 * SelectionChanged.
 */
using System;
using System.Collections;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    /// <summary>
    /// Each item of ItemsSource becomes one button in a horizontal row, and setting ItemsSource
    /// again clears and rebuilds the whole row without raising SelectionChanged. A tap sets
    /// SelectedIndex, and its change handler recolours every button and raises SelectionChanged
    /// with the index and that button's text. An index outside the row gives a null value.
    /// </summary>
    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(int index, object value)
        {
            Index = index;
            Value = value;
        }

        public int Index { get; }
        public object Value { get; }
    }

    public class SfSegmentedControl : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfSegmentedControl), null,
                propertyChanged: (b, o, n) => ((SfSegmentedControl)b).BuildSegments());

        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SfSegmentedControl), 0, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((SfSegmentedControl)b).OnSelectedIndexChanged((int)n));

        public static readonly BindableProperty SelectionTextColorProperty =
            BindableProperty.Create(nameof(SelectionTextColor), typeof(Color), typeof(SfSegmentedControl), Color.White);

        private readonly StackLayout _segments = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };

        public SfSegmentedControl()
        {
            Content = _segments;
        }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        public Color SelectionTextColor
        {
            get => (Color)GetValue(SelectionTextColorProperty);
            set => SetValue(SelectionTextColorProperty, value);
        }

        private void BuildSegments()
        {
            _segments.Children.Clear();
            if (ItemsSource == null) return;

            var index = 0;
            foreach (var item in ItemsSource)
            {
                var segmentIndex = index++;
                var button = new Button { Text = item?.ToString(), HorizontalOptions = LayoutOptions.FillAndExpand };
                button.Clicked += (sender, e) => SelectedIndex = segmentIndex;
                _segments.Children.Add(button);
            }
            MarkSelected();
        }

        private void OnSelectedIndexChanged(int index)
        {
            MarkSelected();
            object value = null;
            if (index >= 0 && index < _segments.Children.Count)
            {
                value = ((Button)_segments.Children[index]).Text;
            }
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(index, value));
        }

        private void MarkSelected()
        {
            for (var i = 0; i < _segments.Children.Count; i++)
            {
                var button = (Button)_segments.Children[i];
                button.TextColor = i == SelectedIndex ? SelectionTextColor : Color.Default;
                button.BackgroundColor = i == SelectedIndex ? Color.Gray : Color.Default;
            }
        }
    }
}
