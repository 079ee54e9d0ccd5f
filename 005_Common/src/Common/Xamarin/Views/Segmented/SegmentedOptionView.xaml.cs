/*
 * One tappable segment of a segmented selector, whose XAML binds to the view itself. Padding
 * leaves a one-unit SelectedColor border on every side but the left, and on all four sides at
 * Index 0. Through triggers, Selected swaps the inner background and label colors. A tap raises
 * Tapped with this instance, and setting Selected is left to the subscriber.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Common.Xamarin.Views.Segmented
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SegmentedOptionView : ContentView
    {
        public event Action<SegmentedOptionView> Tapped; 

        public int Index { get; }
        public string Text { get; }
        public Color SelectedColor { get; }
        public Color UnselectedColor { get; }

        public static readonly BindableProperty SelectedProperty =
            BindableProperty.Create(  
                propertyName: "Selected",  
                returnType: typeof(bool),  
                declaringType: typeof(SegmentedOptionView),  
                defaultValue: false,
                defaultBindingMode: BindingMode.OneWay); 

        public bool Selected
        {
            get => (bool) GetValue(SelectedProperty);
            set => SetValue(SelectedProperty, value);
        }

        public SegmentedOptionView(int index, string text, Color selectedColor, Color unselectedColor)
        {
            Index = index;
            Text = text;
            SelectedColor = selectedColor;
            UnselectedColor = unselectedColor;

            // Bindings made in InitializeComponent read this object, and Index and Text, which
            // raise no change notifications, are already set.
            BindingContext = this;
            InitializeComponent();
        }

        void OnTapped(object sender, EventArgs e)
        {
            Tapped?.Invoke(this);
        }
    }
}
