/*
 * Declares two empty subclasses of the WPF ListBox and ComboBox controls.
 */
namespace Fake_ObvoNia_DialogFramework
{
    public class DormerioAdaptiveListBox: System.Windows.Controls.ListBox
    {
    }
    public class DormerioComboBox : System.Windows.Controls.ComboBox
    {
    }
}
