/*
 * Declares what a main window offers other code: saving server settings, showing messages and
 * modal dialogs, setting a spinning state and operation text, opening an admin dialog and
 * reporting a help identifier.
 */
namespace Lic3Conf.Interfaces
{
    using System;

    public interface IMainWindowServable
    {
        bool SaveServers(bool bUseWibuServers, string customServers);

        void SetSpinningState(bool onoff);

        void ShowMessage_withCaption(string text, string caption);

        void ShowMessageBoxParameter(MessageBoxParameter mbp);

        void ShowModalDialog(IModalUserControl uc, Action callback, string closeText = "");

        void SetOperationMessage(string text);

        void ShowAdminDialog();

        int HelpId { get; }
    }
}
