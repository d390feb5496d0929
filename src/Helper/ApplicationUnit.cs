/*
 * Holds the display data for one selectable screen entry: its name, three icon states, content
 * control, screen id, visibility and margins.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Lic3Conf.Helper
{
    public class ApplicationUnit
    {
        public ApplicationUnit()
        {
            // Every new entry starts visible until MyVisibility is changed.
            MyVisibility = Visibility.Visible;
        }
        public string Name { get; set; }
        public ImageSource Icon { get; set; }
        public ImageSource IconHover { get; set; }
        public ImageSource IconPressed { get; set; }
        public UserControl Content { get; set; }
        public Lic3Lib.IO.Lic3ConfScreen Id { get; set; }
        public Visibility MyVisibility { get; set; }
        public Thickness LeftTextMargin { get; set; }
        public Thickness TopBtnMargin { get; set; }

        /// <summary>
        /// Joins the runtime class name and Id with an underscore, e.g. ApplicationUnit_X when Id
        /// prints as X.
        /// </summary>
        public string AutomationId { get { return GetType().Name + "_" + Id.ToString(); } }
    }
}
