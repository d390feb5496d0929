using Screen = Lic3Lib.IO.Lic3ConfScreen;

namespace Lic3Conf
{
    /// <summary>
    /// The window of the setup's /Activate call: the activate screen alone.
    /// </summary>
    public class SetupActivateWindow : MainWindow
    {
        public SetupActivateWindow() : base(Screen.Activate)
        {
        }
    }

    /// <summary>
    /// The window of the setup's /Select call: the licence list alone.
    /// </summary>
    public class SetupSelectWindow : MainWindow
    {
        public SetupSelectWindow() : base(Screen.Licenses)
        {
        }
    }
}
