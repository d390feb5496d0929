/*
 * Wraps each license entry (Clio) read from a license server in a WPF-bindable item: BuildFromClio
 * filters the raw entries into Flip objects, and the properties turn model fields into display
 * text, icon codes, sort weights and a measured popup table. Borrowing works through
 * collectBorrowSourceCandidatesEvent, whose subscriber supplies the candidate Clios that
 * borrow-return reads and actions search for their borrow server.
 * UpdateProperty_CanUpgrade_CanReturn is called with a ticket to analyse and refresh the
 * upgrade/return flags, confirming a license at most once per Flip. Changed values are announced
 * through PropertyChanged, and LicenseInfoTable caches its table and width in shared fields that
 * FlowWidth relies on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Text;

namespace Lic3Conf
{
    /// <summary>
    /// Bindable view model around one Lic3Lib.Clio held in model; most getters read model directly,
    /// and several return fallback text when it is null.
    /// </summary>
    public class Flip : INotifyPropertyChanged
    {
        /// <summary>
        /// Result of the latest ticket analysis, kept so the return check can read
        /// HasBorrowedLicenses from the same operations set.
        /// </summary>
        internal Lic3Lib.TicketOperationsForUi TicketOperations;

        /// <summary>
        /// Prefix marking values that come from the development overrides in Lic3Lib.IO rather than
        /// from the license itself.
        /// </summary>
        private const String DevId = "Dev: ";

        /// <summary>
        /// Private, so within this class instances come only from BuildFromClio, which also
        /// attaches the model.
        /// </summary>
        private Flip()
        {
            hideDueToBorrowClient = false;
        }

        #region XAML Binding

        public Visibility Visible { get { return Visibility.Visible; } }
        /// <summary>
        /// Raised whenever a borrow-return check or action needs candidate Clios; the subscriber is
        /// expected to fill args.Items.
        /// </summary>
        public event ClioCollector collectBorrowSourceCandidatesEvent;
        public delegate void ClioCollector(Object source, ClioCollectorEventArgs clios);

        /// <summary>
        /// Raised by TriggerSelfDestruction with the confirm status so a listener can react to this
        /// entry's removal.
        /// </summary>
        public event TriggeredSelfDestruction triggeredSelfDestructionEvent;
        public delegate void TriggeredSelfDestruction(Object source, TriggeredSelfDestructionEventArgs args);

        /// <summary>
        /// Static and reset at the start of each BuildFromClio call, so it holds the message from
        /// the most recent call only and is shared by every caller.
        /// </summary>
        public static String ErrorMessage_fromBuildFromClio { get; private set; }

        /// <summary>
        /// clios is enumerated twice, once to build items and once to look for the local warning,
        /// so it must yield the same sequence on both passes.
        /// </summary>
        public static Flip[] BuildFromClio(IEnumerable<Lic3Lib.Clio> clios, ClioCollector eventHandler = null)
        {
            List<Flip> result = new List<Flip>();

            ErrorMessage_fromBuildFromClio = String.Empty;
            foreach (Lic3Lib.Clio clio in clios)
            {
                // Entries with workplace 0 never become items; the only thing taken from them is
                // error code 239 reported by the localhost server.
                if (clio.Workplace == 0)
                {
                    if (clio.ErrorCode == 239 && clio.dataSource.Servername == Lic3Lib.CmAccessHelper.localhost)
                    {
                        ErrorMessage_fromBuildFromClio = Lic3Conf.Properties.Resources.Error_239;
                    }
                    continue;
                }
                switch (clio.TrialType)
                {
                    // Trial types none and olive are dropped; every other trial type gets an item.
                    case Lic3Lib.TrialType.none: continue;
                    case Lic3Lib.TrialType.olive: continue;
                    default: break;
                }

                Flip flip = new Flip
                {
                    CanUpgrade = false,
                    CanBorrow = false,
                };
                
                // The optional handler is attached before the Flip is returned, so its borrow
                // checks work without further wiring by the caller.
                if (eventHandler != null)
                {
                    flip.collectBorrowSourceCandidatesEvent += eventHandler;
                }
                flip.model = clio;
                result.Add(flip);
            }

            // The warning is only looked for when no error was set, so the error message takes
            // precedence over Warning_Activated.
            if (ErrorMessage_fromBuildFromClio == String.Empty)
            {
                Boolean exists = Lic3Lib.IOlazy.Instance.IsDormerioExistingLocal;
                foreach (Lic3Lib.Clio clio in clios)
                {
                    // Flags any localhost entry with a workplace whose units are local-only while
                    // IsDormerioExistingLocal is false; several matches set the same text.
                    if (clio.Workplace != 0 && clio.dataSource.Servername == Lic3Lib.CmAccessHelper.localhost &&
                        clio.UnitsAreLocalOnly && !exists)
                            ErrorMessage_fromBuildFromClio = Lic3Conf.Properties.Resources.Warning_Activated;
                }
            }

            // Optional diagnostic dump of the finished list, written only when the dump option is
            // enabled.
            if (Lic3Lib.ObjectDumpOption.IsEnable) Lic3Lib.ObjectDumperJs.DumpToFile(result, System.Reflection.MethodBase.GetCurrentMethod());
            return result.ToArray();
        }

        public String Server { get { return model.Server; } }
        
        public String Cord { get { return model.Cord; } set { } }

        public String Workplace { get { return model.Workplace.ToString(); } }

        /// <summary>
        /// Adds a suffix to the model's name: LicenseCentralId below 52 gives "Deprecated: name",
        /// evaluation and internalD licenses get an expiry or not-started note, and all others show
        /// the name unchanged.
        /// </summary>
        public String DisplayName
        {
            get
            {
                String customSuffix = String.Empty;
                DateTime displaytime = model.UsagePeriodEnd;
                if (model.LicenseCentralId < 52) customSuffix = "Deprecated: " + model.DisplayName;
                else if (model.LicenseType == Lic3Lib.CustomerAudienceType.evaluation || model.LicenseType == Lic3Lib.CustomerAudienceType.internalD)
                {
                    // For evaluations, an earlier time-bomb end replaces the usage end, so the
                    // sooner of the two dates is shown.
                    if (model.LicenseType == Lic3Lib.CustomerAudienceType.evaluation &&
                        model.TimebombTrial != null &&
                        model.TimebombTrial.UsagePeriodEnd < model.UsagePeriodEnd)
                        displaytime = model.TimebombTrial.UsagePeriodEnd;

                    // MinValue and MaxValue both count as no date; for example a usage end of
                    // MaxValue gives "name (Trial_Unstartet text)" instead of a date in the short
                    // "g" format.
                    if (displaytime > DateTime.MinValue && displaytime != DateTime.MaxValue)
                        customSuffix = String.Format("{0} ({2}{1:g})", model.DisplayName, displaytime, Lic3Conf.Properties.Resources.Trial_Expiration);
                    else customSuffix = String.Format("{0} ({1})", model.DisplayName, Lic3Conf.Properties.Resources.Trial_Unstartet);
                }

                // Covers licenses that matched neither branch above.
                if (customSuffix == String.Empty) customSuffix = model.DisplayName;

                return customSuffix;
            }
        }

        public String Units
        {
            // Shows the local-license text only when the model has zero units and is not
            // fetchable; a fetchable entry with zero units still shows the units/free format, for
            // example 0 and 0.
            get { return (model.Units == 0 && model.BorrowType != Lic3Lib.ClioBorrowType.fetchable) ?
                    Lic3Conf.Properties.Resources.FlipLocal : String.Format(Lic3Conf.Properties.Resources.FlipUnitFree, model.Units, model.Free); }
        }

        public String[] Options { get; set; }

        public List<String> User { get { return model.Users; } }

        public UInt32 FreeUserCount {
            get {
                return model.Free;
            }
            set { RaisePropertyChanged("FreeUserCount"); }
        }

        public String Ticket
        {
            get
            {
                // Null, missing or empty product keys all show the NoProductKey_inFlip text.
                return (model == null || model.ProductKey == null || model.ProductKey.Length == 0)?
                                            Lic3Conf.Properties.Resources.NoProductKey_inFlip :
                                            model.ProductKey;
            }
            set { }
        }

        internal Lic3Lib.Clio model { get; set; }
        
        public String DisplayServer
        {
            get
            {
                // Prefers an address found by the IP lookup for the server name and falls back to
                // the name when the lookup returns null or empty.
                String foundIP = Lic3Lib.Clio.IpLookup.lookup_Get(Server);
                return (foundIP != null && foundIP.Length > 0) ? foundIP : Server;
            }
            set { }
        }

        /// <summary>
        /// Empty for a missing model or for a MinValue/MaxValue end date; otherwise the date in
        /// default format, with the License_Expired note added when IsExpired is true.
        /// </summary>
        internal String Expiry {
            get {
                String customFormat = string.Empty;
                if (model == null) return string.Empty;
                if (model.UsagePeriodEnd == DateTime.MaxValue || model.UsagePeriodEnd == DateTime.MinValue) return string.Empty;
                Boolean expired = IsExpired;
                String result = (customFormat == String.Empty) ?
                    model.UsagePeriodEnd.ToString() : String.Format(customFormat, model.UsagePeriodEnd);
                if (expired)
                {
                    result = result + " (" + Lic3Conf.Properties.Resources.License_Expired + ")";
                }
                return result;
            }
        }

        /// <summary>
        /// Key built from cord, workplace and firm code, for example cord "A", workplace 3, firm
        /// code 10 gives "A:3:10".
        /// </summary>
        internal String Id { get { return CreateId(model.Cord, model.Workplace, model.dataSource.FirmCode); } }
        /// <summary>
        /// Static so the same key can be formed from raw values without a Flip instance.
        /// </summary>
        internal static String CreateId(String cord, Int32 workplace, UInt32 firmcode) { return cord + ":" + workplace + ":" + firmcode; }

        public Boolean CanReturn { get; private set; }
        public String CannotReturnReason { get; private set; }

        public Boolean CanUpgrade { get; private set; }
        public Boolean UpgradeWithDoCleanup { get; private set; }

        /// <summary>
        /// Outcome of GetBorrowAbility; only Supported allows borrowing, and the other values
        /// choose the tooltip.
        /// </summary>
        enum BorrowAbility
        {
            Supported = 1,
            NotSupported,
            NoMoreLicense,
            NotOnServer,
            NoNestedBorrow,
        }
        /// <summary>
        /// Checks run in a fixed order and the first match wins, so a fetchable localhost entry
        /// with no free units reports NoMoreLicense rather than NotOnServer.
        /// </summary>
        private BorrowAbility GetBorrowAbility()
        {
            if (model == null) return BorrowAbility.NotSupported;
            if (model.BorrowType == Lic3Lib.ClioBorrowType.nestedBorrow) return BorrowAbility.NoNestedBorrow;
            // Only fetchable entries with at least one unit can be lent out.
            if (model.BorrowType != Lic3Lib.ClioBorrowType.fetchable || model.Units < 1) return BorrowAbility.NotSupported;
            if (model.Free < 1) return BorrowAbility.NoMoreLicense;
            if (String.Equals(Server, Lic3Lib.CmAccessHelper.localhost)) return BorrowAbility.NotOnServer;

            return BorrowAbility.Supported;
        }

        internal Boolean CanBorrow
        {
            get { return GetBorrowAbility() == BorrowAbility.Supported; }
            private set { }
        }

        /// <summary>
        /// Explains why borrowing is unavailable; Supported and NoNestedBorrow give an empty tip.
        /// </summary>
        public String BorrowLicensesTip
        {
            get
            {
                switch (GetBorrowAbility())
                {
                    case BorrowAbility.NoMoreLicense:
                        return Lic3Conf.Properties.Resources.LicenseLoanedAll;
                    case BorrowAbility.NotOnServer:
                        return Lic3Conf.Properties.Resources.LicenseBorrowNotOnServer;
                    case BorrowAbility.NotSupported:
                        return Lic3Conf.Properties.Resources.LicenseBorrowNotSupported;
                    default:
                        break;
                }
                return String.Empty;
            }
            private set { }
        }

        internal Boolean hideDueToBorrowClient { get; set; }

        /// <summary>
        /// Only a borrowed (nestedBorrow) entry can be returned, and only when a subscriber
        /// supplies candidates among which findBorrowServer finds its source; the event is raised
        /// on every read.
        /// </summary>
        internal Boolean CanBorrowReturn
        {
            get
            {
                if (model == null) return false;
                if (model.BorrowType == Lic3Lib.ClioBorrowType.nestedBorrow)
                {
                    ClioCollectorEventArgs args = new ClioCollectorEventArgs();
                    if (collectBorrowSourceCandidatesEvent != null)
                    {
                        collectBorrowSourceCandidatesEvent(this, args);
                        if (model.findBorrowServer(args.Items) != null) return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Passes the borrow period to the model and returns its result text unchanged.
        /// </summary>
        internal String DoBorrowFetch_inDays(TimeSpan borrowPeriod)
        {
            if (model == null) throw new Exception("Internal error: Model is null");
            return model.DoBorrowFetch(borrowPeriod);
        }

        /// <summary>
        /// Returns a borrowed license to the source found among the event-supplied candidates; with
        /// no subscriber it logs an error, and with no matching source it does nothing.
        /// </summary>
        internal void DoBorrowReturn()
        {
            if (model == null) throw new Exception("Internal error: Model is null");

            ClioCollectorEventArgs args = new ClioCollectorEventArgs();
            if (collectBorrowSourceCandidatesEvent != null)
            {
                collectBorrowSourceCandidatesEvent(this, args);
                Lic3Lib.Clio localClio = model.findBorrowServer(args.Items);
                if (localClio != null) model.DoBorrowReturn_fromClio(localClio);
            }
            else
            {
                Lic3Lib.TraceHelper.Event_aString(System.Diagnostics.TraceEventType.Error, "Could not collect borrow sources");
            }
        }

        /// <summary>
        /// Refreshes CanUpgrade, CanReturn and CannotReturnReason from a ticket analysis, confirms
        /// the license once if required, and appends containers to be removed to the caller's list.
        /// </summary>
        internal void UpdateProperty_CanUpgrade_CanReturn(Lic3Lib.ITicket _upgradeTicket, IEnumerable<Lic3Lib.Clio> allClios,
            ref List<String> containerForRemoval)
        {
            if (model == null) return;

            String cordOfServer = model.ProductKey;
            // Product keys that are not exactly 31 characters long are left untouched, as are
            // tickets whose normalized id differs from this entry's key.
            if (cordOfServer == null || cordOfServer.Length != 31) return;

            if (_upgradeTicket == null ||
                Lic3Lib.Support.normalizeProductKey(_upgradeTicket.Id) != Lic3Lib.Support.normalizeProductKey(cordOfServer)) return;

            // An invalid ticket changes nothing, so the previous flags and TicketOperations stay
            // in place.
            if (_upgradeTicket.Valid)
            {
                Lic3Lib.TicketOperationsForUi ops = Lic3Lib.ClioOp.Analyse_Ticket_Clios(_upgradeTicket, allClios, model).Operations;
                TicketOperations = ops;

                Boolean canUpgrade = ops.Update;
                // Notifications are raised only on real changes, so repeated analyses with the
                // same outcome do not refresh bindings.
                if (CanUpgrade != canUpgrade)
                {
                    CanUpgrade = canUpgrade;

                    RaisePropertyChanged("CanUpgrade");
                }

                // Return is offered for a returnable ticket or a leftover (derelict) container,
                // but pending borrowed licenses block it and supply the tooltip reason.
                Boolean canReturn = ops.Return || ops.Derelict_Container != String.Empty;
                String cannotReturnReason = String.Empty;
                if (canReturn)
                {
                    if (TicketOperations.HasBorrowedLicenses)
                    {
                        canReturn = false;
                        cannotReturnReason = Lic3Conf.Properties.Resources.LicenseSelection_Return_PendingBorrowTip;
                    }
                }
                if (CanReturn != canReturn)
                {
                    CanReturn = canReturn;

                    RaisePropertyChanged("CanReturn");
                }
                if (!String.Equals(cannotReturnReason, CannotReturnReason))
                {
                    CannotReturnReason = cannotReturnReason;

                    RaisePropertyChanged("CannotReturnReason");
                }

                // Confirmation is attempted once per Flip; among entries sharing the ticket's
                // product key only the one with the lowest LicenseCentralId confirms, for example
                // with ids 70, 55 and 80 only the Flip for 55 calls ConfirmLicense, while all
                // three set confirmCalled.
                if (!confirmCalled && ops.Confirm)
                {
                    IEnumerable<Int32> allIdsForSameLicense = allClios.Where(i => Lic3Lib.Support.normalizeProductKey(i.ProductKey) == Lic3Lib.Support.normalizeProductKey(_upgradeTicket.Id)).Select(i => i.LicenseCentralId);
                    Int32 prefIdForDuplicationFree = allIdsForSameLicense.OrderBy(i => i).FirstOrDefault();
                    if (prefIdForDuplicationFree == model.LicenseCentralId)
                    {
                        _upgradeTicket.ConfirmLicense(model.Cord, model.dataSource.FirmCode);
                        Lic3Conf.Events.BaseEvent<EventArgs>.Raise(this, EventArgs.Empty);
                    }
                    confirmCalled = true;
                }

                // Adds to the caller's list rather than replacing it, so one list can gather
                // containers from several Flips.
                if (ops.DoContainerRemove)
                {
                    containerForRemoval.AddRange(ops.ContainerForRemoval);
                }
            }
        }
        public void TriggerSelfDestruction(Lic3Lib.ConfirmCompletedStatus ccs)
        {
            // Without subscribers the call does nothing.
            if (triggeredSelfDestructionEvent == null) return;
            triggeredSelfDestructionEvent(this, new TriggeredSelfDestructionEventArgs() { reasonConfirm = ccs });
        }

        private Boolean confirmCalled = false;

        private Int32 _favRejState = 0;
        /// <summary>
        /// Ignores an unchanged value; otherwise it stores the value, notifies bindings and then
        /// persists it through FavouriteManager.
        /// </summary>
        public Int32 FavouriteState { get { return _favRejState; } set {
                if (_favRejState == value) return;
                _favRejState = value;
                RaisePropertyChanged("FavouriteState");
                FavouriteManager.Instance.SaveFavouriteValue_fromFlip(this);
            } }

        /// <summary>
        /// Maintenance end versions of 114 and above show the development text; DevMax entries with
        /// a non-zero IO version show that instead, prefixed "Dev: ", with 99 mapping to the
        /// development text.
        /// </summary>
        internal String DisplayDormerioVersion {
            get
            {
                if (model == null) return Lic3Conf.Properties.Resources.VersionUnknown;
                if (model.MaintenanceEndVersion >= 114u) return Lic3Conf.Properties.Resources.VersionEntwicklung;

                if (model.DevMax)
                {
                    Int32 ioVersion = Lic3Lib.IO.Instance.Version;
                    if (ioVersion != 0)
                    {
                        if (ioVersion == 99)
                        {
                            return DevId + Lic3Conf.Properties.Resources.VersionEntwicklung;
                        }
                        // Offset by 1985: an IO version of 33 shows "Dev: 2018".
                        return DevId + (ioVersion + 1985).ToString();
                    }
                }

                // Same offset on the license value: a maintenance end version of 30 shows "2015".
                return (model.MaintenanceEndVersion + 1985u).ToString();
            }
        }
        /// <summary>
        /// A missing model counts as expired, which also makes IconStyle return 1 and Significance
        /// return 0.
        /// </summary>
        public Boolean IsExpired { get { return model?.UsagePeriodEndExpired ?? true; } set { } }
        /// <summary>
        /// Returns 1 for expired or unusable local-only licenses, 2 for entries that can be
        /// borrowed or returned, and 0 otherwise; the first check takes precedence.
        /// </summary>
        public Int32 IconStyle {
            get
            {
                if (IsExpired || ((model?.UnitsAreLocalOnly ?? false) && !Lic3Lib.IOlazy.Instance.IsDormerioExistingLocal)) return 1;
                if (CanBorrow || CanBorrowReturn) return 2;

                return 0;
            }
        }

        private Double flowWidth = 0;
        /// <summary>
        /// flowWidth is set as a side effect of building the info table, so a zero value triggers a
        /// build through LicenseInfoTable before returning.
        /// </summary>
        public Double FlowWidth { get { if (flowWidth == 0) { var dummy = LicenseInfoTable; } return flowWidth; } }

        /// <summary>
        /// Static, so every Flip shares the same brush and font objects.
        /// </summary>
        private static Brush redBrush = new SolidColorBrush(System.Windows.Media.Colors.IndianRed);
        private static Brush greenBrush = new SolidColorBrush(System.Windows.Media.Colors.Green);
        private static FontFamily segoeUi = new FontFamily("Segoe UI");

        private Table licenseInfoTable;
        /// <summary>
        /// Excluded from JavaScript serialization, so object dumps skip this property.
        /// </summary>
        [ScriptIgnore]
        public Table LicenseInfoTable
        {
            // Built once and cached, but rebuilt on every read for DevMax entries because their
            // rows include values read from Lic3Lib.IO.
            get
            {
                Boolean canUseClioDetails = model != null;
                Boolean isDebug = canUseClioDetails && model.DevMax;
                Boolean hidesLanguages = canUseClioDetails && model.ModuleCodes.Contains(ModIdDb.GenericModuleCode);

                if (licenseInfoTable == null || isDebug)
                {
                    // Splits the header resource on newlines and drops the last character of each
                    // piece; seven headers must come out for indices 0 to 6.
                    String[] rowHeaders = Lic3Conf.Properties.Resources.LicensePopupInfo
                                                    .Split(new Char[] { '\n' })
                                                    .Select(s => s.Substring(0, s.Length - 1)).ToArray();

                    Double width_1 = 0.0;
                    Double width_2 = 0.0;
                    licenseInfoTable = New_InfoTable();
                    // The red attention row comes first so it heads the popup for local-only
                    // licenses that cannot be used here.
                    if ((model?.UnitsAreLocalOnly ?? false) && !Lic3Lib.IOlazy.Instance.IsDormerioExistingLocal)
                    {
                        AddToInfo(licenseInfoTable, ref width_1, ref width_2,
                            Lic3Conf.Properties.Resources.LicenseAttention, Lic3Conf.Properties.Resources.LicenseUseless, redBrush);
                    }
                    if (canUseClioDetails)
                    {
                        AddToInfo(licenseInfoTable, ref width_1, ref width_2, rowHeaders[0], model.ClientId);
                    }
                    AddToInfo(licenseInfoTable, ref width_1, ref width_2, rowHeaders[1], Workplace);
                    AddToInfo(licenseInfoTable, ref width_1, ref width_2, rowHeaders[2], DisplayDormerioVersion);
                    AddToInfo(licenseInfoTable, ref width_1, ref width_2, rowHeaders[3], Expiry, IsExpired ? redBrush : null);
                    AddToInfo(licenseInfoTable, ref width_1, ref width_2, rowHeaders[4], DisplayServer);
                    AddToInfo(licenseInfoTable, ref width_1, ref width_2, rowHeaders[5], Ticket);
                    AddToInfo(licenseInfoTable, ref width_1, ref width_2, rowHeaders[6], Cord);
                    if (canUseClioDetails)
                    {
                        AddToInfo(licenseInfoTable, ref width_1, ref width_2, Lic3Conf.Properties.Resources.LicenseLocality,
                                model.UnitsAreLocalOnly ? Lic3Conf.Properties.Resources.LicenseLocality_Local : Lic3Conf.Properties.Resources.LicenseLocality_Server);
                        if (model.BorrowType == Lic3Lib.ClioBorrowType.nestedBorrow)
                        {
                            String[] rowHeaders2 = Lic3Conf.Properties.Resources.LicenseBorrowPopupInfo
                                                        .Split(new Char[] { '\n' })
                                                        .Select(s => s.Substring(0, s.Length - 1)).ToArray();

                            AddToInfo(licenseInfoTable, ref width_1, ref width_2,
                                              rowHeaders2[0], "✓", greenBrush);
                            AddToInfo(licenseInfoTable, ref width_1, ref width_2,
                                rowHeaders2[1],
                                model.BorrowExpirationTime.GetDateTime().ToLocalTime().ToString());

                        }
                        else if (model.BorrowType == Lic3Lib.ClioBorrowType.fetchable)
                        {
                            // With zero borrowed licenses it shows none; with some borrowed and no
                            // units left it shows all; otherwise the count, for example 2 borrowed
                            // and 3 units gives the LicenseLoanedCount text with 2.
                            Int32 borrowedLicenses = model.BorrowedLicenses != null ? model.BorrowedLicenses.Count() : 0;
                            String s;
                            if (borrowedLicenses == 0)
                            {
                                s = Lic3Conf.Properties.Resources.LicenseLoanedNone;
                            }
                            else if (borrowedLicenses > 0 && model.Units == 0)
                            {
                                s = Lic3Conf.Properties.Resources.LicenseLoanedAll;
                            }
                            else
                            {
                                s = String.Format(Lic3Conf.Properties.Resources.LicenseLoanedCount, borrowedLicenses);
                            }
                            AddToInfo(licenseInfoTable, ref width_1, ref width_2,
                                Lic3Conf.Properties.Resources.LicenseLoanedPopupInfo,
                                s, greenBrush);
                        }

                        String country_displayName = String.Empty;

                        // Development overrides: a non-zero country mask from Lic3Lib.IO is turned
                        // into a 64-bit BitArray and replaces the license country, with a "Dev: "
                        // prefix.
                        if (isDebug)
                        {
                            UInt64 enforcedCountries = Lic3Lib.IO.Instance.Countries;
                            if (enforcedCountries != 0)
                            {
                                BitArray ba = new BitArray(BitConverter.GetBytes(enforcedCountries));
                                country_displayName = DevId + ModIdDb.GetDisplayText_forCountry_orDefault(Lic3Lib.Clio.effectiveCountryFromBitArray(ba), Lic3Conf.Properties.Resources.LicenseCountry_Default);
                            }
                        }
                        if (country_displayName == String.Empty)
                        {
                            country_displayName = ModIdDb.GetDisplayText_forCountry_orDefault(model.Country, Lic3Conf.Properties.Resources.LicenseCountry_Default);
                        }
                        AddToInfo(licenseInfoTable, ref width_1, ref width_2, Lic3Conf.Properties.Resources.LicenseCountry, country_displayName);

                        StringBuilder modules_displayNameList = new StringBuilder();
                        // Module names are sorted case-insensitively in the current culture and
                        // joined with newlines into one value cell.
                        foreach (String s in App.modIds.GetDisplayNamesOfModules_forLanguages(model.ModuleCodes, model.Languages)
                                                        .OrderBy(s => s, StringComparer.CurrentCultureIgnoreCase))
                        {
                            if (modules_displayNameList.Length != 0)
                            {
                                modules_displayNameList.Append("\n");
                            }
                            modules_displayNameList.Append(s);
                        }
                        Boolean languagesAreEffective = false;
                        BitArray effectiveLanguages = model.Languages;
                        if (isDebug)
                        {
                            UInt64 enforcedLanguages = Lic3Lib.IO.Instance.Languages;
                            if (enforcedLanguages != 0)
                            {
                                languagesAreEffective = true;
                                effectiveLanguages = new BitArray(BitConverter.GetBytes(enforcedLanguages));
                            }
                        }
                        // Languages are hidden when the module codes include the generic module
                        // code, unless the entry is DevMax; languages forced by IO carry the "Dev:
                        // " prefix.
                        if (!hidesLanguages || isDebug)
                        {
                            foreach (String s in ModIdDb.GetDisplayNameOfLanguages(effectiveLanguages)
                                                            .OrderBy(s => s, StringComparer.CurrentCultureIgnoreCase))
                            {
                                if (modules_displayNameList.Length != 0)
                                {
                                    modules_displayNameList.Append("\n");
                                }
                                if (languagesAreEffective) modules_displayNameList.Append(DevId);

                                modules_displayNameList.Append(s);
                            }
                        }
                        AddToInfo(licenseInfoTable, ref width_1, ref width_2, Lic3Conf.Properties.Resources.LicenseModules, modules_displayNameList.ToString());

                        // Extra rows shown only for DevMax entries: the module set when known, and
                        // a check mark for the flag.
                        if (model.DevMax)
                        {
                            Lic3Lib.IO.ModuleSetEnum mse = Lic3Lib.IO.Instance.ModuleSet;
                            if (mse != Lic3Lib.IO.ModuleSetEnum.Unknown)
                            {
                                AddToInfo(licenseInfoTable, ref width_1, ref width_2, "ModuleSet:", DevId + mse.ToString());
                            }
                            AddToInfo(licenseInfoTable, ref width_1, ref width_2, "DevMax Flag:", "✓", greenBrush);
                        }
                    }

                    // Column widths are the widest measured label and value from all AddToInfo
                    // calls; their sum becomes flowWidth, which stops FlowWidth from triggering
                    // another build.
                    licenseInfoTable.Columns[0].Width = new GridLength(width_1);
                    licenseInfoTable.Columns[1].Width = new GridLength(width_2);
                    flowWidth = width_1 + width_2;
                    RaisePropertyChanged("FlowWidth");
                    RaisePropertyChanged("Flow");
                }

                return licenseInfoTable;
            }
        }

        private Table New_InfoTable()
        {
            Table infoTable = new Table();
            infoTable.Columns.Add(new TableColumn());
            infoTable.Columns.Add(new TableColumn());

            return infoTable;
        }

        /// <summary>
        /// Adds one label/value row in its own row group; each TextBlock is measured with unlimited
        /// space, and the running widths grow to the widest text plus padding, for example a label
        /// 80 wide and a value 120 wide raise w1 to at least 90 and w2 to at least 135.
        /// </summary>
        private void AddToInfo(Table t, ref Double w1, ref Double w2, String in1, String in2, Brush Foreground = null)
        {
            TableRowGroup trg = new TableRowGroup();
            t.RowGroups.Add(trg);
            TableRow row = new TableRow();
            t.RowGroups[t.RowGroups.Count - 1].Rows.Add(row);
            Size avail = new Size(Double.PositiveInfinity, Double.PositiveInfinity);
            Paragraph para1 = new Paragraph();
            TextBlock block1 = new TextBlock() { Text = in1, TextWrapping = TextWrapping.NoWrap, FontSize = 12, FontFamily = segoeUi, LineHeight = 20 };
            para1.Inlines.Add(block1);
            block1.Measure(avail);
            Paragraph para2 = new Paragraph();
            // The value is semibold and uses the given brush when one is passed; otherwise it
            // keeps the default foreground.
            TextBlock block2 = new TextBlock() { Text = in2, TextWrapping = TextWrapping.NoWrap, FontWeight = FontWeights.SemiBold, FontSize = 12, FontFamily = segoeUi };
            if (Foreground != null)
            {
                block2.Foreground = Foreground;
            }
            para2.Inlines.Add(block2);
            block2.Measure(avail);
            row.Cells.Add(new TableCell(para1));
            row.Cells.Add(new TableCell(para2));
            w1 = Math.Max(w1, block1.DesiredSize.Width + 10.0);
            w2 = Math.Max(w2, block2.DesiredSize.Width + 15.0);
        }

        /// <summary>
        /// Ranking weight: any localhost entry scores 5000, expired entries score 0, and others
        /// score their unit count, so localhost outranks remote entries with fewer than 5000 units.
        /// </summary>
        public UInt32 Significance
        {
            get
            {
                if (Server == Lic3Lib.CmAccessHelper.localhost) return 5000;

                if (IsExpired) return 0;

                return model.Units;
            }
        }

        /// <summary>
        /// Only entries that can be borrowed or returned from a borrow take focus.
        /// </summary>
        public Boolean IsFocusable
        {
            get
            {
                if (CanBorrow) return true;
                if (CanBorrowReturn) return true;
                return false;
            }
        }
        #endregion XAML Binding

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Copies nothing and skips the call when no handler is attached, so raising before any
        /// binding exists is harmless.
        /// </summary>
        public void RaisePropertyChanged(String propertyName) { if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName)); }
    }
}
