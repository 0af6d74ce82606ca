/*
 * Runs a stocktake screen where the operator fills in user, location, product code and quantity in
 * that order, by keyboard or by Honeywell scanner, and each accepted count is saved as a stock
 * level row. DoEntryAccept is the step machine: it revalidates every earlier field, then moves on
 * from whichever box is current. On the quantity step it calls LogStocktake. Scans arrive through
 * Scanner_OnBarcodeScanned and ProcessBarcode, which fill the code and then enter the same
 * machine. LoadHistory fills the lookup caches that validation and LoadStockItem read, and
 * LogStocktake keeps the history and the scanned-ID list in step with each new row.
 */
using System;

using Xamarin.Forms;
using System.Collections.ObjectModel;
using System.Collections.Generic;

using RetailMobility.Custom_Controls;
using System.Linq;
using RetailMobility.Databases.Models;
using System.Threading.Tasks;
using RetailMobility.Models;
using Honeywell.AIDC.CrossPlatform;
using RetailMobility.Helpers;
using RetailMobility.Interfaces;
using RetailMobility.ValueConverters;

namespace RetailMobility.ViewModels
{
    public class StocktakePageModel : BasePageModel
    {
        #region "Constants"
        /// <summary>
        /// Size of the on-screen recent history.
        /// </summary>
        const int HISTORY_LENGTH = 7;
        #endregion

        #region "Fields"
        /// <summary>
        /// Opened in ViewIsAppearing, then disposed and set to null in ViewIsDisappearing, so it
        /// exists only while the page is shown. The scan callback and the sync hooks pause and
        /// resume it.
        /// </summary>
        HoneywellScanner m_scanner;

        // view data
        string m_strUser = string.Empty;
        string m_strLocation = string.Empty;
        string m_strCode = string.Empty;
        string m_strProductCode = string.Empty;
        string m_strDescription = string.Empty;
        string m_strPrice = string.Empty;
        bool m_blnIsPromotion = false;
        /// <summary>
        /// Stock already counted for the current item at the current location. LoadStockItem
        /// replaces it with a summed count or with an empty string.
        /// </summary>
        string m_strLevel = "0";
        string m_strQuantity = string.Empty;

        // progress
        double m_dblProgress = 0;
        string m_strProgressStatus = "Preparing...";

        // history
        ObservableCollection<StocktakeHistory> m_lstStocktakeHistoryList = new ObservableCollection<StocktakeHistory>();

        // scanned items
        readonly List<int> m_lstScannedItemIDs = new List<int>();

        // lookup lists
        List<DBStockCodes> m_lstStockCodes = new List<DBStockCodes>();
        /// <summary>
        /// These lookup caches are filled by LoadHistory. Until it has run they are empty, so
        /// ValidateCode rejects every code. Only the levels cache is refreshed after each save.
        /// </summary>
        List<DBStockItems> m_lstStockItems = new List<DBStockItems>();
        List<DBStockLevels> m_lstStockLevels = new List<DBStockLevels>();

        // misc.
        bool m_blnIsList;
        /// <summary>
        /// Starts true so the preload panel shows first. ShowPanel keeps at most one of IsList and
        /// IsPreload true.
        /// </summary>
        bool m_blnIsPreload = true;

        // entries
        BoxedEntry m_beUserEntry;
        BoxedEntry m_beLocationEntry;
        BoxedEntry m_beCodeEntry;
        BoxedEntry m_beQuantityEntry;
        /// <summary>
        /// The box that DoEntryAccept treats as active. Focus writes this field directly and raises
        /// no change notification, while ProcessBarcode sets it through CurrentEntry.
        /// </summary>
        BoxedEntry m_beCurrentEntry;
        #endregion

        #region "Concerns"
        public bool IsList
        {
            get
            {
                return (m_blnIsList);
            }
            set
            {
                m_blnIsList = value;
                this.RaisePropertyChanged("IsList");
            }
        }

        public bool IsPreload
        {
            get
            {
                return (m_blnIsPreload);
            }
            set
            {
                m_blnIsPreload = value;
                this.RaisePropertyChanged("IsPreload");
            }
        }
        #endregion

        #region "Properties"
        public BoxedEntry CurrentEntry
        {
            get
            {
                return (m_beCurrentEntry);
            }
            set
            {
                m_beCurrentEntry = value;
                this.RaisePropertyChanged("CurrentEntry");
            }
        }

        public BoxedEntry UserEntry
        {
            get
            {
                return (m_beUserEntry);
            }
            set
            {
                m_beUserEntry = value;
                this.RaisePropertyChanged("UserEntry");
            }
        }

        public BoxedEntry LocationEntry
        {
            get
            {
                return (m_beLocationEntry);
            }
            set
            {
                m_beLocationEntry = value;
                this.RaisePropertyChanged("LocationEntry");
            }
        }

        public BoxedEntry CodeEntry
        {
            get
            {
                return (m_beCodeEntry);
            }
            set
            {
                m_beCodeEntry = value;
                this.RaisePropertyChanged("CodeEntry");
            }
        }

        public BoxedEntry QuantityEntry
        {
            get
            {
                return (m_beQuantityEntry);
            }
            set
            {
                m_beQuantityEntry = value;
                this.RaisePropertyChanged("QuantityEntry");
            }
        }

        public string User
        {
            get
            {
                return (m_strUser);
            }
            set
            {
                m_strUser = value;
                this.RaisePropertyChanged("User");
            }
        }

        public string Location
        {
            get
            {
                return (m_strLocation);
            }
            set
            {
                m_strLocation = value;
                this.RaisePropertyChanged("Location");
            }
        }

        public string Code
        {
            get
            {
                return (m_strCode);
            }
            set
            {
                m_strCode = value;
                this.RaisePropertyChanged("Code");
            }
        }

        public string ProductCode
        {
            get
            {
                return (m_strProductCode);
            }
            set
            {
                m_strProductCode = value;
                this.RaisePropertyChanged("ProductCode");
            }
        }

        public string Description
        {
            get
            {
                return (m_strDescription);
            }
            set
            {
                m_strDescription = value;
                this.RaisePropertyChanged("Description");
            }
        }

        public string Price
        {
            get
            {
                return (m_strPrice);
            }
            set
            {
                m_strPrice = value;
                this.RaisePropertyChanged("Price");
            }
        }

        public bool IsPromotion
        {
            get
            {
                return (m_blnIsPromotion);
            }
            set
            {
                m_blnIsPromotion = value;
                this.RaisePropertyChanged("IsPromotion");
            }
        }

        public string Level
        {
            get
            {
                return (m_strLevel);
            }
            set
            {
                m_strLevel = value;
                this.RaisePropertyChanged("Level");
            }
        }

        public string Quantity
        {
            get
            {
                return (m_strQuantity);
            }
            set
            {
                m_strQuantity = value;
                this.RaisePropertyChanged("Quantity");
            }
        }

        public double Progress
        {
            get
            {
                return (m_dblProgress);
            }
            set
            {
                m_dblProgress = value;
                this.RaisePropertyChanged("Progress");
            }
        }

        public string ProgressStatus
        {
            get
            {
                return (m_strProgressStatus);
            }
            set
            {
                m_strProgressStatus = value;
                this.RaisePropertyChanged("ProgressStatus");
            }
        }

        public ObservableCollection<StocktakeHistory> StocktakeHistoryList
        {
            get
            {
                return (m_lstStocktakeHistoryList);
            }
            set
            {
                m_lstStocktakeHistoryList = value;
                this.RaisePropertyChanged("StocktakeHistoryList");
            }
        }

        #endregion

        #region "Methods"
        /// <summary>
        /// Handles one scan. The user and location must already be valid. A non-blank quantity
        /// means an item is part-way through being counted, so the scan is refused rather than
        /// replacing that item's code. Otherwise the scanned text becomes the product code and
        /// DoEntryAccept runs its code step.
        /// </summary>
        async Task ProcessBarcode(string strBarcode, string strSymbology)
        {
            try
            {
                // Needed only as the ref argument for ValidateLocation; DoEntryAccept parses the
                // location again itself.
                int intLocation = 0;

                // Makes the user box current and locks every later box, so the user must be fixed
                // first.
                if (!ValidateUser())
                {
                    CurrentEntry = UserEntry;
                    Enable(LocationEntry, false);
                    Enable(CodeEntry, false);
                    Enable(QuantityEntry, false);
                    return;
                }

                if (!ValidateLocation(ref intLocation))
                {
                    CurrentEntry = LocationEntry;
                    Enable(CodeEntry, false);
                    Enable(QuantityEntry, false);
                    return;
                }

                if (!string.IsNullOrEmpty(Quantity))
                {
                    AudioNotifications.EmitFailure();
                    await CoreMethods.DisplayAlert("Entry not complete", "Quantity is not blank.", "Ok");
                    return;
                }

                ProductCode = strBarcode;
                // Making the code box current stops DoEntryAccept at the code step, which loads
                // the item and moves on to quantity instead of logging a count.
                CurrentEntry = CodeEntry;

                DoEntryAccept(strSymbology);
            }
            catch (Exception ex)
            {
                await CoreMethods.DisplayAlert("Error", ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Reloads the three lookup caches, rebuilds the scanned-ID list from all stock levels and
        /// fills the on-screen history with at most seven rows. The join is an inner join, so a
        /// level whose ItemID has no stock item is neither shown nor marked as scanned.
        /// </summary>
        async Task LoadHistory()
        {
            try
            {
                ScreenLoading("Loading...", true);

                // get all lookup lists
                m_lstStockCodes = await App.Database.GetStockCodes();
                m_lstStockItems = await App.Database.GetStockItems();
                m_lstStockLevels = await App.Database.GetStockLevels();

                // clear scanned item IDs
                m_lstScannedItemIDs.Clear();

                // create history item list
                var lstAllHistory = from sl in m_lstStockLevels
                                    join si in m_lstStockItems on sl.ItemID equals si.ItemID
                                    select new StocktakeHistory(sl.ItemID, sl.LevelID, sl.Location, si.Code, si.Description, sl.Count, sl.Uploaded);

                // The joined rows are walked backwards. With ten rows, for example, rows ten down
                // to four are kept for display, while the IDs from all ten rows go into the
                // scanned list.
                var lstHistory = new List<StocktakeHistory>();

                // loop through list in reverse to get the last ## items
                foreach (var objHistory in lstAllHistory.Reverse())
                {
                    // add each new item ID to a list so we know whether to add them in gray on the stock code trawler
                    if (!m_lstScannedItemIDs.Contains(objHistory.ItemID))
                        m_lstScannedItemIDs.Add(objHistory.ItemID);

                    // only add as many items to the display list as required
                    if (lstHistory.Count < HISTORY_LENGTH)
                        lstHistory.Add(objHistory);
                }

                // use main thread to set changes
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The history collection is bound to the view, so it is changed only through
                    // the main thread.
                    StocktakeHistoryList.Clear();

                    foreach (var objHistory in lstHistory)
                        StocktakeHistoryList.Add(objHistory);
                });
            }
            catch (Exception ex)
            {
                await CoreMethods.DisplayAlert("Error", ex.Message, "Ok");
            }
            finally
            {
                // Runs even when loading fails, so the loading state set by ScreenLoading is
                // always cleared.
                ScreenFinished();
            }
        }

        /// <summary>
        /// Saves one count as a new stock level row stamped with the user and the UTC time, then
        /// updates the history and the caches without a full reload. Because it is async void,
        /// DoEntryAccept goes on clearing the form before the save finishes, and errors show only
        /// as an alert.
        /// </summary>
        async void LogStocktake(int intLocation, int intItemID, int intQuantity)
        {
            try
            {
                // get stockitem
                DBStockItems objItem = await App.Database.GetStockItem(intItemID);

                // create timestamped level
                Guid gLevelID = Guid.NewGuid();
                // The same new Guid goes into the stored row and into the history entry, so both
                // refer to one level. The history entry starts as not uploaded.
                await App.Database.InsertStockLevel(new DBStockLevels(gLevelID, this.User, intItemID, intLocation, intQuantity, DateTime.UtcNow));

                // create history item
                if (m_lstStocktakeHistoryList.Count >= HISTORY_LENGTH)
                    m_lstStocktakeHistoryList.RemoveAt(HISTORY_LENGTH - 1);

                // Newest rows go first. With seven rows already shown, the oldest at index 6 is
                // removed before the insert at index 0, so the list stays at seven.
                m_lstStocktakeHistoryList.Insert(0, new StocktakeHistory(intItemID, gLevelID, intLocation, objItem.Code, objItem.Description, intQuantity, false));
                // Marks the item as counted, so LoadStockItem sums its levels the next time the
                // item is entered.
                if (!m_lstScannedItemIDs.Contains(intItemID))
                    m_lstScannedItemIDs.Add(intItemID);

                // refresh lookup list
                m_lstStockLevels = await App.Database.GetStockLevels();
            }
            catch (Exception ex)
            {
                await CoreMethods.DisplayAlert("Error", ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Shows the item's code, description, price and promotion flag. Level gets the total
        /// already counted for this item at this location, and only items in the scanned-ID list
        /// are summed. For example, levels of 3 and 5 at location 12 and 4 at location 7 give "8"
        /// for location 12. A zero total shows as blank, not "0".
        /// </summary>
        async void LoadStockItem(int intItemID, int intLocation)
        {
            try
            {
                int intQuantity = 0;

                // get stock item from DB and populate view data
                DBStockItems objItem = await App.Database.GetStockItem(intItemID);

                this.Code = objItem.Code;
                this.Description = objItem.Description;
                // C2 formats as currency with two decimals in the current culture; 4.5 becomes
                // "$4.50" under en-US.
                this.Price = objItem.Price.ToString("C2");
                this.IsPromotion = objItem.IsPromotion;

                // if stock item already scanned, get total quantity
                if(m_lstScannedItemIDs.Contains(intItemID))
                {
                    // m_lstScannedItemIDs is built by LoadHistory and extended by LogStocktake.
                    foreach (var objLevel in m_lstStockLevels)
                    {
                        // check for same item and location
                        if(objLevel.ItemID == intItemID && objLevel.Location == intLocation)
                        {
                            // add quantity
                            intQuantity += objLevel.Count;
                        }
                    }
                }

                // set quantity if existing, else clear the previous item's level
                this.Level = intQuantity > 0 ? intQuantity.ToString() : string.Empty;
            }
            catch (Exception ex)
            {
                await CoreMethods.DisplayAlert("Error", ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Blanks only the item details; callers clear the product code and quantity themselves.
        /// </summary>
        async void ClearStockItem()
        {
            try
            {
                this.Code = string.Empty;
                this.Description = string.Empty;
                this.Price = string.Empty;
                this.IsPromotion = false;
                this.Level = string.Empty;
            }
            catch (Exception ex)
            {
                await CoreMethods.DisplayAlert("Error", ex.Message, "Ok");
            }
        }

        // validation
        bool ValidateUser()
        {
            try
            {     
                // Only an empty user is rejected, and any non-empty text passes. The alert is not
                // awaited, so false comes back while the dialog is still showing.
                if (this.User.Length == 0)
                {
                    AudioNotifications.EmitFailure();
                    this.CoreMethods.DisplayAlert("Invalid User", "User field can not be blank.", "Ok");
                    return false;
                }
            }
            catch (Exception ex)
            {
                this.CoreMethods.DisplayAlert("Error", ex.Message, "Ok");
            }

            return true;
        }

        /// <summary>
        /// Requires a non-blank location that parses as an Int32 and returns the value through
        /// intLocation. When false is returned, intLocation keeps whatever value was passed in.
        /// </summary>
        bool ValidateLocation(ref int intLocation)
        {
            try
            {     
                // not blank?
                if (this.Location.Length == 0)
                {
                    AudioNotifications.EmitFailure();
                    this.CoreMethods.DisplayAlert("Invalid Location", "Location field can not be blank.", "Ok");
                    return false;
                }

                // For example, "12" passes as 12, while "A1" or "99999999999" fail.
                if (!TryParseInteger(this.Location, ref intLocation))
                {
                    AudioNotifications.EmitFailure();
                    this.CoreMethods.DisplayAlert("Invalid Location", "Location field must be numeric", "Ok");
                    return false;
                }
            }
            catch (Exception ex)
            {
                this.CoreMethods.DisplayAlert("Error", ex.Message, "Ok");
            }

            return true;
        }

        /// <summary>
        /// Resolves ProductCode to an item ID from the cached lists. Stock codes are searched
        /// first, then item codes, and the first exact, case-sensitive match wins. A code found in
        /// neither list, or a lookup that throws, ends in the not-found alert and false.
        /// </summary>
        bool ValidateCode(ref int intItemID, string strSymbology = "")
        {
            try
            {
                // not blank?
                if (this.ProductCode.Length == 0)
                {
                    AudioNotifications.EmitFailure();
                    this.CoreMethods.DisplayAlert("Invalid Code", "Stock code field can not be blank.", "Ok");
                    return false;
                }

                // first check stockcodes
                DBStockCodes objCode = m_lstStockCodes.Where(i => i.Code == this.ProductCode).FirstOrDefault();
                // A stock code match wins even if some other item has the same item code.
                if (objCode != null)
                {
                    intItemID = objCode.ItemID;
                    return true;
                }

                // stock not found so check stockitems
                DBStockItems objItem = m_lstStockItems.Where(i => i.Code == this.ProductCode).FirstOrDefault();
                if (objItem != null)
                {
                    intItemID = objItem.ItemID;
                    return true;
                }
            }
            catch (Exception ex)
            {
                this.CoreMethods.DisplayAlert("Error", ex.Message, "Ok");
            }

            AudioNotifications.EmitFailure();
            this.CoreMethods.DisplayAlert("Invalid Code", "Item '" + this.ProductCode + "' not found in stocktake list.", "Ok");
            return false;
        }

        /// <summary>
        /// Requires a non-blank quantity that parses as an Int32. Zero and negative numbers pass;
        /// "-2" gives -2.
        /// </summary>
        bool ValidateQuantity(ref int intQuantity)
        {
            try
            {
                if (this.Quantity.Length == 0)
                {
                    AudioNotifications.EmitFailure();
                    this.CoreMethods.DisplayAlert("Invalid Quantity", "Quantity field can not be blank.", "Ok");
                    return false;
                }

                if (!TryParseInteger(this.Quantity, ref intQuantity))
                {
                    AudioNotifications.EmitFailure();
                    this.CoreMethods.DisplayAlert("Invalid Quantity", "Please enter a valid quantity.", "Ok");
                    return false;
                }
            }
            catch (Exception ex)
            {
                this.CoreMethods.DisplayAlert("Error", ex.Message, "Ok");
            }

            return true;
        }

        /// <summary>
        /// Null boxes are skipped, so callers need not check whether each entry box has been set.
        /// </summary>
        void Enable(BoxedEntry objEntry, bool blnEnable)
        {
            if(objEntry != null)
                objEntry.IsEnabled = blnEnable;
        }

        /// <summary>
        /// Also records the box as current, but through the field, so no CurrentEntry change
        /// notification is raised.
        /// </summary>
        void Focus(BoxedEntry objEntry)
        {
            if (objEntry != null)
            {
                objEntry.Focus();
                m_beCurrentEntry = objEntry;
            }
        }

        /// <summary>
        /// Resets the form so that only the user box is enabled and focused, then reloads the data.
        /// Because User has just been cleared, LoadData then enables only the user box.
        /// </summary>
        void Preload()
        {
            // clear all fields 
            this.User = string.Empty;
            this.Location = string.Empty;
            Enable(this.LocationEntry, false);

            this.ProductCode = string.Empty;
            Enable(this.CodeEntry, false);

            this.Quantity = string.Empty;
            Enable(this.QuantityEntry, false);

            Enable(this.UserEntry, true);
            Focus(this.UserEntry);

            // reload data
            LoadData();
        }

        /// <summary>
        /// Uses Int32.Parse with the current culture. Any exception (null, bad format, overflow)
        /// becomes false and leaves intOutput unchanged. Leading and trailing spaces are accepted,
        /// so " 12 " gives 12, while "1.5" fails.
        /// </summary>
        bool TryParseInteger(string strText, ref int intOutput)
        {
            try
            {
                intOutput = Int32.Parse(strText);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Multiplying by 1.0 forces floating-point division, so step 3 of 4 gives 0.75, not 0. A
        /// total of zero gives Infinity, or NaN when the step is also 0.
        /// </summary>
        void UpdateProgressBar(int intCurrStep, int intTotalSteps)
        {
            // update progress bar
            double dblProgress = (intCurrStep * 1.0) / intTotalSteps;

            // update progress data
            this.Progress = dblProgress;
        }

        /// <summary>
        /// Index 1 shows the list panel, 2 shows the preload panel, and any other value hides both.
        /// </summary>
        void ShowPanel(int intIndex)
        {
            this.IsList = false;
            this.IsPreload = false;

            if (intIndex == 1)
                this.IsList = true;
            else if (intIndex == 2)
                this.IsPreload = true;
        }
        #endregion

        #region "Callback methods"
        /// <summary>
        /// The reader is disabled while a scan is processed, so a second scan cannot start
        /// ProcessBarcode before the first has returned.
        /// </summary>
        private async void Scanner_OnBarcodeScanned(BarcodeDataArgs e)
        {
            m_scanner.DisableBarcodeReader();

            await ProcessBarcode(e.Data, e.SymbologyName);

            m_scanner.EnableBarcodeReader();
        }
        #endregion

        #region "Functions"
        /// <summary>
        /// Called when a box is accepted or after a scan. It walks the four fields in order,
        /// revalidates each one, and stops at the step that matches the current box. For example,
        /// with the location box current and a valid user and location, it enables and focuses the
        /// code box and returns. A field that fails is cleared, and the boxes after it are locked
        /// or left as they are.
        /// </summary>
        public async void DoEntryAccept(string strSymbology = "")
        {
            try
            {
                // -1 marks a value not yet parsed; each one is filled by its validator before any
                // later step reads it.
                int intLocation = -1;
                int intQuantity = -1;
                int intItemID = -1;

                if (!ValidateUser())
                {
                    this.User = string.Empty;
                    Focus(this.UserEntry);
                    Enable(this.LocationEntry, false);
                    Enable(this.CodeEntry, false);
                    Enable(this.QuantityEntry, false);
                    return;
                }

                // Each step returns after advancing, so one accept moves the form forward by
                // exactly one box.
                if (m_beCurrentEntry == this.UserEntry)
                {
                    Enable(this.LocationEntry, true);
                    Focus(this.LocationEntry);
                    return;
                }

                /////////
                /// LOCATION FIELD
                /////////

                // validate scanned location
                if (!ValidateLocation(ref intLocation))
                {
                    this.Location = string.Empty;
                    Focus(this.LocationEntry);
                    Enable(this.CodeEntry, false);
                    Enable(this.QuantityEntry, false);
                    return;
                }

                if (m_beCurrentEntry == this.LocationEntry)
                {
                    Enable(this.CodeEntry, true);
                    Focus(this.CodeEntry);
                    return;
                }

                /////////
                /// CODE FIELD
                /////////

                // validate scanned code
                if (!ValidateCode(ref intItemID, strSymbology))
                {
                    // Focus is not moved. Clearing the code and the item details means a new code
                    // is needed before a quantity can be entered.
                    this.ProductCode = string.Empty;
                    Enable(this.QuantityEntry, false);
                    ClearStockItem();
                    return;
                }

                if (m_beCurrentEntry == this.CodeEntry)
                {
                    // The location parsed above is passed on, so Level shows what has already been
                    // counted for this item at this location.
                    LoadStockItem(intItemID, intLocation);
                    AudioNotifications.EmitSuccess();
                    Enable(this.QuantityEntry, true);
                    Focus(this.QuantityEntry);
                    return;
                }

                /////////
                /// QUANTITY FIELD
                /////////

                // check entered quantity
                if (!ValidateQuantity(ref intQuantity))
                {
                    this.Quantity = string.Empty;
                    Focus(this.QuantityEntry);
                    return;
                }

                // After logging, only the item fields are cleared. User and location stay, so the
                // next code or scan logs to the same location.
                if (m_beCurrentEntry == this.QuantityEntry)
                {
                    // log stocktake
                    LogStocktake(intLocation, intItemID, intQuantity);

                    // clear calculated fields
                    this.ProductCode = string.Empty;
                    this.Quantity = string.Empty;
                    Enable(this.QuantityEntry, false);
                    ClearStockItem();

                    return;
                }
            }
            catch (Exception ex)
            {
                await CoreMethods.DisplayAlert("Error", ex.Message, "Ok");
            }
        }
        #endregion

        #region "Page Methods"
        /// <summary>
        /// Clears the loading state at once; data is loaded later, when the view appears.
        /// </summary>
        public override void Init(object initData)
        {
            base.Init(initData);

            ScreenFinished();
        }

        /// <summary>
        /// A new scanner is opened and its handler attached each time the page appears, before
        /// Preload resets the form and loads the data.
        /// </summary>
        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            m_scanner = new HoneywellScanner();
            m_scanner.OpenBarcodeReader("default");
            m_scanner.OnBarcodeScanned += Scanner_OnBarcodeScanned;

            Preload();
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            // The handler is detached before disposal so that no later scan reaches this page.
            m_scanner.OnBarcodeScanned -= Scanner_OnBarcodeScanned;
            m_scanner.Dispose();
            m_scanner = null;

            base.ViewIsDisappearing(sender, e);
        }
        #endregion

        #region "Sync methods"
        /// <summary>
        /// Pauses scanning for the length of a sync; OnSyncCompleted resumes it.
        /// </summary>
        protected override void OnSyncStarting()
        {
            // disable the barcode reader
            m_scanner.DisableBarcodeReader();
        }

        /// <summary>
        /// When the sync asks for a reload, the form is reset and the data reloaded before scanning
        /// resumes.
        /// </summary>
        protected override void OnSyncCompleted(bool blnReloadRequired)
        {
            if (blnReloadRequired)
                Preload();

            // enable the barcode reader
            m_scanner.EnableBarcodeReader();
        }
        #endregion

        #region "Data Methods"
        /// <summary>
        /// Locks the discovery lists, the sync server and every entry box while LoadHistory runs,
        /// then unlocks them. Each later box is enabled only when the fields before it hold text.
        /// Because the method is async void, Preload returns before loading ends.
        /// </summary>
        async void LoadData()
        {       
            ////////////
            /// Disable DISCOVERY
            ////////////

            // update Globals
            Globals.Discovery.ListsAvailable = false;
            Globals.SyncServer.Enabled = false;

            ////////////
            /// Disable Entry boxes
            ////////////

            Enable(this.UserEntry, false);
            Enable(this.LocationEntry, false);
            Enable(this.CodeEntry, false);
            Enable(this.QuantityEntry, false);

            ////////////
            /// Load history
            ////////////

            await LoadHistory();

            ////////////
            /// Enable Entry boxes
            ////////////

            Enable(this.UserEntry, true);

            // For example, with a user and a location filled in but no loaded item Code, the user,
            // location and code boxes are enabled and the quantity box stays locked.
            if (this.User.Length > 0)
            {
                Enable(this.LocationEntry, true);

                if (this.Location.Length > 0)
                {
                    Enable(this.CodeEntry, true);

                    if (this.Code.Length > 0)
                        Enable(this.QuantityEntry, true);
                }
            }

            ////////////
            /// Enable DISCOVERY
            ////////////

            // update Globals
            Globals.Discovery.ListsAvailable = true;
            Globals.SyncServer.Enabled = true;
        }
        #endregion
    }
}
