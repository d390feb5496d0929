/*
 * Singleton state machine that, after the flips are read, asks the user in a modal dialog whether
 * to update and return licenses, then performs those steps and finally runs an optional finalizer.
 * Each ReadCompleted from AccessFlips calls Process_afterUpdate_ofFlips_inActiveViewModel, which
 * runs one step according to the step flags, and that step triggers the next read, so the chain
 * advances one step per read. The flip source, ticket operations, window, dialog factory and
 * enable check are all replaceable and start as Mock implementations or defaults.
 */
using Lic3Conf.Interfaces;
using Lic3Conf.Properties;
using Lic3Lib;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Lic3Conf
{
    class UpdateModel
    {
        ObservableCollection<Flip> dataFlip;

        /// <summary>
        /// Step flags, consumed in order: ask, then update, then return; the chain is finished when
        /// all three are false.
        /// </summary>
        bool AskUser_inProcess_afterUpdate_ofFlips_inActiveViewModel = true;  // 1. at the beginning popup a question
        bool DoUpdate_inProcess_afterUpdate_ofFlips_inActiveViewModel = false;// 2. update licenses
        bool DoReturn_inProcess_afterUpdate_ofFlips_inActiveViewModel = false;// 3. return licenses
        /// <summary>
        /// True after the action button or an expired countdown, false after the delay button.
        /// </summary>
        internal bool ActionClicked;

        /// <summary>
        /// Continuation set by PerformLicenseUpdate_executeDeferred; it is cleared before it is
        /// invoked, so it runs at most once per setting.
        /// </summary>
        System.Action Finalizer_inProcess_afterUpdate_ofFlips_inActiveViewModel = null;// 4. called at the end

        public IMainWindowServable MainWindowServable = new Mock.MainWindowServable();
        /// <summary>
        /// The action passed in runs when the dialog's countdown finishes, which counts as choosing
        /// the action.
        /// </summary>
        public Func<Action, IModalUserControl> UxCreator = (Action act) => { UpdateControl uc = new UpdateControl(); uc.TimerReachedGoal = act; return uc; };
        /// <summary>
        /// When this returns false, the chain runs no step and only invokes a pending finalizer.
        /// </summary>
        public Func<bool> IsEnabled = () => { return Lic3Lib.IO.Instance.DoAutoUpdate; };

        Interfaces.IAccessFlips _AccessFlips = new Mock.AccessFlips();
        Interfaces.ITicketOperations _TicketsOperations = new Mock.TicketOperations();

        private UpdateModel()
        {
            ResetProcess_afterUpdate_ofFlips_inActiveViewModel();
        }
        internal static UpdateModel InstanceForUnitTest()
        {
            return new UpdateModel();
        }

        private static readonly UpdateModel instance = new UpdateModel();
        public static UpdateModel Instance {  get { return instance; } }

        public IAccessFlips AccessFlips
        {
            get { return _AccessFlips; }
            set 
            { 
                // Unsubscribes from the previous source so its reads no longer drive this model;
                // the new value must not be null, since it is subscribed to at once.
                if (_AccessFlips != null)
                    _AccessFlips.ReadCompleted -= OnProcess_afterUpdate_ofFlips_inActiveViewModel;

                _AccessFlips = value;
                _AccessFlips.ReadCompleted += OnProcess_afterUpdate_ofFlips_inActiveViewModel;
                // The collection is fetched once here, so later steps see changes only if the
                // source updates this same collection.
                dataFlip = _AccessFlips.Get();
            }
        }

        public ITicketOperations TicketOperations
        {
            get { return _TicketsOperations; }
            set { _TicketsOperations = value; }
        }

        bool displayUx = false;
        IModalUserControl uc;
        public ICommand ActionCommand => _ActionCommand ?? (_ActionCommand = new RelayCommand(() => { if (uc != null) { ActionClicked = true; uc.CloseWindow(); } }, () => { return true; }));  ICommand _ActionCommand;
        public string ActionText { get; set; }
        public ICommand DelayCommand => _DelayCommand ?? (_DelayCommand = new RelayCommand(() => { if (uc != null) { ActionClicked = false; uc.CloseWindow(); } }, () => { return true; })); ICommand _DelayCommand;
        public string DelayText { get; set; }
        public string InfoText { get; set; }
        public bool AutoClose { get; set; }

        /// <summary>
        /// A flip qualifies only with ticket operations, no borrowed licenses and its Update flag
        /// set.
        /// </summary>
        internal static bool FlipCanUpdate(Flip flip)
        {
            if (flip.TicketOperations == null)
                return false;
            if (flip.TicketOperations.HasBorrowedLicenses)
                return false;
            if (!flip.TicketOperations.Update)
                return false;
            return true;
        }

        internal static IEnumerable<Flip> GetFlips_forUpdate(IEnumerable<Flip> flips)
        {
            // Flips are grouped by the first 29 characters of their product key, and flips with a
            // missing or shorter key are dropped; e.g. two flips whose keys share those 29
            // characters form one group.
            var flipGrouping = flips.Where(flip => flip.model != null && flip.model.ProductKey != null && flip.model.ProductKey.Length >= 29).GroupBy(flip => flip.model.ProductKey.Substring(0, 29));

            List<Flip> forUpdate = new List<Flip>();
            foreach (var group in flipGrouping)
            {
                // A group counts only if every member qualifies, and then just its first flip is
                // passed on, so there is one flip per key prefix.
                if (group.All(flip => FlipCanUpdate(flip)))
                    forUpdate.Add(group.First());
            }
            return forUpdate;
        }

        /// <summary>
        /// Like FlipCanUpdate, but it also needs a model, rejects flips the expiry filter matches
        /// and checks the Return flag instead.
        /// </summary>
        internal static bool FlipShouldReturn(Flip flip, FilterForExpired h)
        {
            if (flip.TicketOperations == null)
                return false;
            if (flip.model == null)
                return false;
            if (flip.TicketOperations.HasBorrowedLicenses)
                return false;
            if (h.IsFiltered(flip.model))
                return false;
            if (!flip.TicketOperations.Return)
                return false;
            return true;
        }

        internal static IEnumerable<Flip> GetFlips_forReturn(IEnumerable<Flip> flips)
        {
            var flipGrouping = flips.Where(flip => flip.model != null && flip.model.ProductKey != null && flip.model.ProductKey.Length >= 29).GroupBy(flip => flip.model.ProductKey.Substring(0, 29));

            var filterForExpired = new FilterForExpired(); // do not return expiring licenses, because most likely instantly another one will be borrowed
            List<Flip> forReturn = new List<Flip>();
            foreach (var group in flipGrouping)
            {
                if (group.All(flip => FlipShouldReturn(flip, filterForExpired)))
                    forReturn.Add(group.First());
            }

            return forReturn;
        }

        /// <summary>
        /// This function is the starting point of an asynchronous chain of calls
        /// 1. there is some data available
        /// 2. there is something to return or update
        /// 3. the user is asked in a modal dialog
        /// 4. AskUserCallback() reads the flips again, which leads to Process_afterUpdate_ofFlips_inActiveViewModel() doing update and return
        /// 5. in the last step the finalizer is called
        /// </summary>
        internal void AskUser()
        {
            // Cleared first, so the question is not asked again on the next read, even when this
            // method returns early.
            AskUser_inProcess_afterUpdate_ofFlips_inActiveViewModel = false;

            // With no data no step flag is set, so the caller's closing check finds the chain done
            // and runs the finalizer.
            if (dataFlip == null)
                return; // there is no data to be process !!!
            if (GetFlips_forReturn(dataFlip).Any())   // is there any license to return?
                DoReturn_inProcess_afterUpdate_ofFlips_inActiveViewModel = true;

            if (GetFlips_forUpdate(dataFlip).Any())    // is there any license to update?
                DoUpdate_inProcess_afterUpdate_ofFlips_inActiveViewModel = true;

            // If neither step applies, no dialog is shown and the chain ends when control returns
            // to the caller.
            if (DoUpdate_inProcess_afterUpdate_ofFlips_inActiveViewModel || DoReturn_inProcess_afterUpdate_ofFlips_inActiveViewModel)
            {
                // Without a finalizer the user may delay; with one, from a deferred run, the delay
                // text is emptied, AutoClose is set and the shutdown text is shown.
                if (Finalizer_inProcess_afterUpdate_ofFlips_inActiveViewModel == null)
                {
                    AutoClose = false;
                    ActionText = Resources.Update_Button_Action;
                    DelayText = Resources.Update_Button_Delay;
                    InfoText = Resources.Update_Text;
                }
                else
                {
                    AutoClose = true;
                    DelayText = String.Empty;
                    ActionText = Resources.Update_Button_Action;
                    InfoText = Resources.Update_Text_Shutdown;
                }

                displayUx = true;
                // A finished countdown marks the action as chosen, so an unanswered dialog goes on
                // with update and return.
                uc = UxCreator(() => { ActionClicked = true; });
                MainWindowServable.ShowModalDialog(uc, AskUserCallback, ""); // continues with AskUserCallback()
            }
        }

        internal void AskUserCallback()
        {
            if (!ActionClicked)
            { // the user delayed: skip update and return
                DoReturn_inProcess_afterUpdate_ofFlips_inActiveViewModel = false;
                DoUpdate_inProcess_afterUpdate_ofFlips_inActiveViewModel = false;
            }
            // With both step flags cleared, this read only reaches the closing check and ends the
            // chain.
            RecursiveCall_InProcess_afterUpdate_ofFlips_inActiveViewModel();
        }


        async Task<bool> DoUpdate()
        {
            bool success = false;

            DoUpdate_inProcess_afterUpdate_ofFlips_inActiveViewModel = false; // don't do it again
            DoReturn_inProcess_afterUpdate_ofFlips_inActiveViewModel = true;

            ObservableCollection<Flip> flips = dataFlip;
            if (GetFlips_forUpdate(flips).Any())
            {
                IEnumerable<Flip> updateFlips = GetFlips_forUpdate(flips);
                success = await TicketOperations.UpdateLicensesAsync(updateFlips);
                if (!success)
                    DoReturn_inProcess_afterUpdate_ofFlips_inActiveViewModel = false; // don't do it again since we are not allowed to return
            }

            // The read happens even when nothing was updated, so the chain moves on to the return
            // step or, after a failure, to its end.
            RecursiveCall_InProcess_afterUpdate_ofFlips_inActiveViewModel();

            return success;
        }

        async Task<bool> DoReturn()
        {
            bool result = false;

            DoReturn_inProcess_afterUpdate_ofFlips_inActiveViewModel = false; // don't do it again

            ObservableCollection<Flip> flips = dataFlip;
            // Unlike DoUpdate, the next read happens only when something was returned; otherwise
            // the caller's closing check ends the chain, since every flag is already cleared.
            if (GetFlips_forReturn(flips).Any())
            {
                IEnumerable<Flip> retFlips = GetFlips_forReturn(flips);
                result = await TicketOperations.ReturnLicenseAsync(retFlips);

                RecursiveCall_InProcess_afterUpdate_ofFlips_inActiveViewModel();
            }

            return result;
        }

        private void RecursiveCall_InProcess_afterUpdate_ofFlips_inActiveViewModel()
        {
            // Reading raises ReadCompleted, which calls back into the processing method; this is
            // what moves the chain to its next step.
            _AccessFlips.Read();
        }

        internal void ResetProcess_afterUpdate_ofFlips_inActiveViewModel()
        {
            AskUser_inProcess_afterUpdate_ofFlips_inActiveViewModel = true;
            DoUpdate_inProcess_afterUpdate_ofFlips_inActiveViewModel = false;
            DoReturn_inProcess_afterUpdate_ofFlips_inActiveViewModel = false;
            Finalizer_inProcess_afterUpdate_ofFlips_inActiveViewModel = null;
        }

        internal void OnProcess_afterUpdate_ofFlips_inActiveViewModel(object sender, EventArgs ev)
        {
            Process_afterUpdate_ofFlips_inActiveViewModel();
        }

        /// <summary>
        /// Being async void, each call returns to its caller at its first real await, and the chain
        /// continues through later ReadCompleted events.
        /// </summary>
        internal async void Process_afterUpdate_ofFlips_inActiveViewModel()
        {
            // When auto update is off, no step runs, but a pending finalizer is still invoked once
            // so a deferred caller can go on.
            if (!IsEnabled())
            {
                if (Finalizer_inProcess_afterUpdate_ofFlips_inActiveViewModel != null)
                {
                    System.Action temp = Finalizer_inProcess_afterUpdate_ofFlips_inActiveViewModel;
                    Finalizer_inProcess_afterUpdate_ofFlips_inActiveViewModel = null;
                    temp();
                }
                return;
            }
            if (AskUser_inProcess_afterUpdate_ofFlips_inActiveViewModel)
                AskUser();
            else if (DoUpdate_inProcess_afterUpdate_ofFlips_inActiveViewModel || DoReturn_inProcess_afterUpdate_ofFlips_inActiveViewModel)
            {
                // Only one step runs per pass and update comes first; each step triggers the next
                // read itself.
                if (DoUpdate_inProcess_afterUpdate_ofFlips_inActiveViewModel)
                    await DoUpdate(); // this function will call OnProcess_afterUpdate_ofFlips_inActiveViewModel as long as there exists something to be updated
                else if (DoReturn_inProcess_afterUpdate_ofFlips_inActiveViewModel)
                    await DoReturn();
            }

            // Once every flag is false the chain is complete, and the finalizer, if one is set,
            // runs once here.
            if (AskUser_inProcess_afterUpdate_ofFlips_inActiveViewModel == false &&
                DoUpdate_inProcess_afterUpdate_ofFlips_inActiveViewModel == false &&
                DoReturn_inProcess_afterUpdate_ofFlips_inActiveViewModel == false)
            {
                if (Finalizer_inProcess_afterUpdate_ofFlips_inActiveViewModel != null)
                {
                    System.Action temp = Finalizer_inProcess_afterUpdate_ofFlips_inActiveViewModel;
                    Finalizer_inProcess_afterUpdate_ofFlips_inActiveViewModel = null;
                    temp();
                }
            }
        }
        internal void PerformLicenseUpdate_executeDeferred(Action continueWith)
        {
            // If no dialog was ever offered, the continuation runs at once and the chain is not
            // restarted.
            if (!displayUx)
            {
                continueWith();
                return;
            }
            // Otherwise the chain restarts at the question with the continuation as finalizer, so
            // it runs once update and return finish, are declined, or find nothing to do.
            ResetProcess_afterUpdate_ofFlips_inActiveViewModel();
            Finalizer_inProcess_afterUpdate_ofFlips_inActiveViewModel = continueWith;
            Process_afterUpdate_ofFlips_inActiveViewModel();
        }
    }
}
