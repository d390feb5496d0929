/*
 * Pairs a display string with a flag saying whether the entry may be chosen, and ToString returns
 * the string so a combo box shows it as text. Empty() supplies a one-element array holding a
 * placeholder from the resources that cannot be selected.
 */
namespace Lic3Conf
{
    public class SelectableComboBoxItem
    {
        internal string _valueAsString;
        internal bool _isSelectable;
        public static SelectableComboBoxItem[] Empty()
        {
            return new SelectableComboBoxItem[]{
                new SelectableComboBoxItem(Lic3Conf.Properties.Resources.FetchDongleConnectedNone, false)
            };
        }

        public SelectableComboBoxItem(string str, bool b)
        {
            _valueAsString = str;
            _isSelectable = b;
        }
        public override string ToString()
        {
            return _valueAsString;
        }
        public string ValueAsString { get { return _valueAsString; } }
        public bool IsSelectable { get { return _isSelectable; } }
    }

}
