using System.Windows.Controls;

namespace Lic3Conf
{
    /// <summary>
    /// Interaction logic for viewer.xaml
    /// </summary>
    public partial class Viewer : UserControl
    {
        /// <summary>
        /// InitializeComponent loads viewer.xaml; named XAML elements are null before this call.
        /// </summary>
        public Viewer()
        {
            InitializeComponent();
        }
    }
}
