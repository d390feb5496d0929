/*
 * IMainWindowServable whose members do nothing or return false, except HelpId and ShowModalDialog,
 * which go through public delegate fields that can be replaced.
 */
using Lic3Conf.Interfaces;
using System;

namespace Lic3Conf.Mock
{
    class MainWindowServable : IMainWindowServable
    {
        bool IMainWindowServable.SaveServers(bool bUseWibuServers, string customServers) { return false; }
        void IMainWindowServable.SetSpinningState(bool onoff) { }
        void IMainWindowServable.ShowMessage_withCaption(string text, string caption) { }
        void IMainWindowServable.ShowMessageBoxParameter(MessageBoxParameter mbp) { }
        public Func<int> HelpIdM = () => { return -1; };
        /// <summary>
        /// Falls back to -1 when HelpIdM is set to null.
        /// </summary>
        int IMainWindowServable.HelpId { get { return HelpIdM?.Invoke() ?? -1; } }
        void IMainWindowServable.SetOperationMessage(string text) { }
        void IMainWindowServable.ShowAdminDialog() { }
        /// <summary>
        /// By default no dialog is shown and the continuation runs at once, as it also does when
        /// this field is null.
        /// </summary>
        public Action<IModalUserControl, Action, string> ShowModalDialogM = (IModalUserControl a, Action b, string c) => { b?.Invoke(); };
        void IMainWindowServable.ShowModalDialog(IModalUserControl a, Action b, string c) 
        {
            if (ShowModalDialogM != null)
                ShowModalDialogM(a,b,c);
            else
                b?.Invoke(); 
        }
    }
}
