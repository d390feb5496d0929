/*
 * Returns or updates licenses flip by flip on worker threads while the main window shows a busy
 * spinner. Each method stops at the first failing flip and reports false; the finally block turns
 * the spinner off even when an operation throws.
 */
using Lic3Conf.Interfaces;
using Lic3Lib;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lic3Conf
{
    class TicketOperationsWithUI : ITicketOperations
    {
        public IMainWindowServable MainWindow = Lic3Conf.MainWindow.Instance();

        public async Task<bool> ReturnLicenseAsync(IEnumerable<Flip> flips)
        {
            bool result = true;
            MainWindow.SetSpinningState(true);
            try
            {
                foreach (Flip flip in flips)
                {
                    MessageWithRetry problem = await Task.Run(() => flip.TicketOperations.DoReturn());
                    // A return counts as failed only when it has both a message and retry actions;
                    // otherwise the flip is treated as done.
                    if (problem.message.Length > 0 && problem.retry != null)
                    {
                        List<Func<bool>> retryFunc = new List<Func<bool>>(problem.retry);
                        // Each pass reruns only the retries that failed in the pass before, for at
                        // most three passes; e.g. if two of three succeed in pass one, pass two
                        // runs just the third.
                        for (int i = 0; i < 3; i++)
                        {
                            List<Func<bool>> retryFailed = new List<Func<bool>>();
                            foreach (Func<bool> r in retryFunc)
                                if (await Task.Run(r) == false)
                                    retryFailed.Add(r);
                            retryFunc = retryFailed;
                            if (retryFailed.Count == 0)
                                break;
                        }
                        // A retry still failing after three passes ends the loop and makes the
                        // whole call return false.
                        if (retryFunc.Count > 0)
                        {
                            result = false;
                            break;
                        }
                    }
                }
            }
            finally
            {
                MainWindow.SetSpinningState(false);
            }

            return result;
        }

        public async Task<bool> UpdateLicensesAsync(IEnumerable<Flip> flips)
        {
            bool result = true;
            MainWindow.SetSpinningState(true);
            try
            {
                foreach (Flip flip in flips)
                {
                    string errorText = await Task.Run(() => flip.TicketOperations.DoUpdate(true));
                    // Any non-empty error text is shown under the fetch-failed caption, and the
                    // remaining flips are skipped.
                    if (errorText != string.Empty)
                    {
                        MainWindow.ShowMessage_withCaption(errorText, Lic3Conf.Properties.Resources.FetchFailed);
                        result = false;
                        break;
                    }
                }
            }
            finally
            {
                MainWindow.SetSpinningState(false);
            }

            return result;
        }
    }
}
