/*
 * Code-behind for an overlay control that only loads its XAML content and has no logic.
 */
using System.Windows.Controls;

namespace Lic3Conf
{
    /// <summary>
    /// Interaktionslogik für WaitingOverlay.xaml
    /// </summary>
    public partial class WaitingOverlay : UserControl
    {        
        public WaitingOverlay()
        {
            InitializeComponent();
        }
    }
}
