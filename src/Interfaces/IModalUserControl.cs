/*
 * Lets a modal control expose its UserControl and receive a settable close action.
 */
namespace Lic3Conf.Interfaces
{
    using System;
    using System.Windows.Controls;

    public interface IModalUserControl
    {
        Action CloseWindow { get; set; }

        UserControl MyControl { get; }
    }
}
