/*
 * Backs a list row shown as either a checkbox or a radio button. SetIcon picks one of four static
 * icon strings, which all items share, from the display mode and the selection state. Setting
 * Selected or ShowAsCheckbox runs SetIcon again, so the icon follows both, and Selected also
 * switches the text between the inherited active and inactive colors.
 */
using Xamarin.Forms;

namespace Common.Xamarin.Utils
{
    /// <summary>
    /// A selectable item that can set a radio button or check box as selected
    /// </summary>
    public class SelectableItem : BaseViewModel
    {
        /// <summary>
        /// The icon to display when the object is selected
        /// </summary>
        public static string IconChecked { get; set; }

        /// <summary>
        /// The icon to display when the object is unselected
        /// </summary>
        public static string IconUnchecked { get; set; }

        /// <summary>
        /// Icon to show if this object is selected and displaying as a radio button
        /// </summary>
        public static string IconRadioSelected { get; set; }

        /// <summary>
        /// Icon to show if this object is unselected and displaying as a radio button
        /// </summary>
        public static string IconRadioUnselected { get; set; }

        /// <summary>
        /// Whether this object should be display as a checkbox or a radio button
        /// </summary>
        private bool _showAsCheckbox;
        public bool ShowAsCheckbox
        {
            get => _showAsCheckbox;
            set
            {
                // SetIcon runs on every set, so changing the display mode swaps checkbox icons for
                // radio icons without touching Selected.
                SetProperty(ref _showAsCheckbox, value);
                SetIcon();
            }
        }

        /// <summary>
        /// Use to display the text in this cell
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The selection state of the object.  Changes the underlying selection icon when set
        /// </summary>
        private bool _selected;
        public bool Selected
        {
            get => _selected;
            set
            {
                SetProperty(ref _selected, value);
                // ActiveColor and InactiveColor come from BaseViewModel; selecting an item also
                // recolours its text.
                TextColor = _selected ? ActiveColor : InactiveColor;
                SetIcon();
            }
        }

        /// <summary>
        /// The icon to display in the checkbox / radio button
        /// </summary>
        private string _selectionIcon;
        public string SelectionIcon
        {
            get => _selectionIcon;
            set => SetProperty(ref _selectionIcon, value);
        }

        private Color _textColor;

        public Color TextColor
        {
            get => _textColor;
            set => SetProperty(ref _textColor, value);
        }

        public SelectableItem()
        {
            // Fields are set directly, bypassing the property setters. The icon is read from
            // IconUnchecked at this moment, so static icons assigned later do not update items
            // that already exist.
            _showAsCheckbox = true;
            _selectionIcon = IconUnchecked;
            _textColor = InactiveColor;
        }

        public SelectableItem(string name, bool isSelected = false)
        {
            _showAsCheckbox = true;
            _selectionIcon = IconUnchecked;
            _textColor = InactiveColor;

            Name = name;
            // Going through the Selected setter instead of the field applies the matching text
            // colour and icon for the initial state; name is assigned directly and can be null.
            Selected = isSelected;
        }

        public void SetIcon()
        {
            // Checkbox mode is the default from both constructors, so radio icons appear only
            // after ShowAsCheckbox is set to false.
            if (ShowAsCheckbox)
            {
                SelectionIcon = Selected ? IconChecked : IconUnchecked;
            }
            else
            {
                SelectionIcon = Selected ? IconRadioSelected : IconRadioUnselected;
            }
        }
    }
}
