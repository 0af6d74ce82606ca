/*
 * Lists stocktake counts and lets the user edit one. LoadHistory reads stock items and stock
 * levels from the app database, keeps both lists in fields, and joins them on ItemID into
 * StocktakeHistory rows. PopulateEdit then picks a row by index and fills the Location,
 * Description, Price and Quantity fields from the cached lists. Accept parses those fields back,
 * updates the cached level and the selected row, and saves the level. Both methods work only on
 * the lists cached by the last load, so LoadHistory must have run first. A completed sync reloads
 * the history when it reports that a reload is needed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RetailMobility.Models;
using System.Collections.ObjectModel;
using RetailMobility.Databases.Models;

namespace RetailMobility.ViewModels
{
    public class StocktakeHistoryPageModel : BasePageModel
    {
        #region Models
        #region Variables
        private string m_strLocation = string.Empty;
        private string m_strDescription = string.Empty;
        private string m_strPrice = string.Empty;
        private string m_strQuantity = string.Empty;
        private double m_dblProgress = 0.0;
        private string m_strProgressStatus = "Preparing...";
        private bool m_blnIsPopup = false;
        private ObservableCollection<StocktakeHistory> m_lstStocktakeHistory = new ObservableCollection<StocktakeHistory>();
        private StocktakeHistory m_objSelectedStocktake = new StocktakeHistory();
        /// <summary>
        /// These cached lists are filled by LoadHistory. PopulateEdit and Accept search them by
        /// LevelID and ItemID, and Accept changes entries in place before saving.
        /// </summary>
        private List<DBStockItems> m_lstStockItems = new List<DBStockItems>();
        private List<DBStockLevels> m_lstStockLevels = new List<DBStockLevels>();

        #endregion

        #region Properties
        public string Location
        {
            get { return m_strLocation; }
            set
            {
                m_strLocation = value;
                RaisePropertyChanged();
            }
        }
        public string Description
        {
            get { return m_strDescription; }
            set
            {
                m_strDescription = value;
                RaisePropertyChanged();
            }
        }
        public string Price
        {
            get { return m_strPrice; }
            set
            {
                m_strPrice = value;
                RaisePropertyChanged();
            }
        }
        public string Quantity
        {
            get { return m_strQuantity; }
            set
            {
                m_strQuantity = value;
                RaisePropertyChanged();
            }
        }
        public StocktakeHistory SelectedStocktake
        {
            get { return m_objSelectedStocktake; }
            set
            {
                m_objSelectedStocktake = value;
                RaisePropertyChanged();
            }
        }
        public ObservableCollection<StocktakeHistory> StocktakeHistoryList
        {
            get { return m_lstStocktakeHistory; }
            set
            {
                m_lstStocktakeHistory = value;
                RaisePropertyChanged();
            }
        }
        public bool IsPopup
        {
            get { return m_blnIsPopup; }
            set
            {
                m_blnIsPopup = value;
                RaisePropertyChanged();
            }
        }
        public double Progress
        {
            get { return m_dblProgress; }
            set
            {
                m_dblProgress = value;
                RaisePropertyChanged();
            }
        }

        public string ProgressStatus
        {
            get { return m_strProgressStatus; }
            set { 
                m_strProgressStatus = value;
                RaisePropertyChanged();
            }
        }
        #endregion

        #endregion

        #region Methods
        /// <summary>
        /// Each level with a matching item becomes one row; a level whose ItemID has no item is
        /// left out. The loading screen is always closed in the finally block, even after an error
        /// alert.
        /// </summary>
        private async void LoadHistory()
        {
            try
            {
                this.ScreenLoading("Loading History...");

                m_lstStockItems = await App.Database.GetStockItems();
                m_lstStockLevels = await App.Database.GetStockLevels();


                var items = from sl in m_lstStockLevels
                            join si in m_lstStockItems on sl.ItemID equals si.ItemID
                            select new StocktakeHistory(sl.ItemID, sl.LevelID, sl.Location, si.Code, si.Description, sl.Count, sl.Uploaded);

                // The existing collection is cleared and refilled rather than replaced, so bound
                // views get collection-change events. Join keeps the order of the stock levels, so
                // Reverse puts the last level read at the top.
                StocktakeHistoryList.Clear();
                foreach (var item in items.Reverse())
                {
                    StocktakeHistoryList.Add(item);
                }
            }
            catch (Exception x)
            {
                await CoreMethods.DisplayAlert("Error", x.Message, "Ok");
            }
            finally
            {
                this.ScreenFinished();
            }
        }

        /// <summary>
        /// Int32.Parse throws on null, non-numeric or out-of-range text, and any of these returns
        /// false with 0. For example, "12" gives true and 12, while "abc" or "3000000000" gives
        /// false and 0.
        /// </summary>
        bool TryParseInteger(string strText, out int intOutput)
        {
            try
            {
                intOutput = Int32.Parse(strText);
                return true;
            }
            catch { 
                intOutput = 0;
                return false;
            }
        }

        /// <summary>
        /// Multiplying by 1.0 makes this a double division. Step 3 of 4 gives 0.75. With zero total
        /// steps the result is Infinity, or NaN when the current step is also 0.
        /// </summary>
        void UpdateProgressBar(int intCurrStep, int intTotalSteps)
        {
            double dblCurrProg = (intCurrStep * 1.0 / intTotalSteps);
            Progress = dblCurrProg;
        }

        /// <summary>
        /// Works on the row set by PopulateEdit through the field, not the property. Validation
        /// stops at the first bad field with an alert and leaves the popup open. Exceptions,
        /// including "No Stock selected.", are shown as an error alert and also leave the popup
        /// open.
        /// </summary>
        public async void Accept()
        {
            try
            {
                if (m_objSelectedStocktake == null)
                {
                    throw new System.Exception("No Stock selected.");
                }


                // When no level has the selected LevelID, FirstOrDefault returns null and IndexOf
                // gives -1, so the check below raises the "No Stock selected." error.
                int intIndex = m_lstStockLevels.IndexOf(m_lstStockLevels.Where(i => i.LevelID == m_objSelectedStocktake.LevelID).FirstOrDefault());

                if (intIndex < 0)
                {
                    throw new System.Exception("No Stock selected.");
                }

                int intQty = 0;
                int intLocation = 0;

                // Quantity is checked before Location. If both are invalid, only the quantity
                // alert is shown.
                if (!TryParseInteger(Quantity, out intQty))
                {
                    await CoreMethods.DisplayAlert("Edit Scan","Please enter a valid quantity.","Ok");
                    return;
                }

                if (!TryParseInteger(Location, out intLocation))
                {
                    await CoreMethods.DisplayAlert("Edit Scan", "Please enter a valid location", "Ok");
                    return;
                }

                // Update Count & Location
                m_lstStockLevels[intIndex].Location = intLocation;
                m_lstStockLevels[intIndex].Count = intQty;
                // Marks the edited level as not yet uploaded, so it counts as pending again after
                // the edit.
                m_lstStockLevels[intIndex].Uploaded = false; // Pending Upload

                m_objSelectedStocktake.Location = intLocation;
                m_objSelectedStocktake.Count = intQty;

                // Save Data
                await App.Database.InsertStockLevel(m_lstStockLevels[intIndex]);

                IsPopup = false;

            }
            catch (Exception x){
                await CoreMethods.DisplayAlert("Error", x.Message, "Ok");
            }
        }

        public void Cancel()
        {
            IsPopup = false; // Hide Popup
        }

        /// <summary>
        /// An index outside StocktakeHistoryList throws, and the error is shown as an alert. The
        /// selected row is assigned straight to the field, so no property change is raised for
        /// SelectedStocktake.
        /// </summary>
        public void PopulateEdit(int intIndex)
        {
            try
            {
                m_objSelectedStocktake = this.StocktakeHistoryList[intIndex];
                if (m_objSelectedStocktake == null)
                {
                    throw new System.Exception("No Stock selected.");
                }


                DBStockItems objStockItem = null;
                bool blnStockFound = false;
                foreach (DBStockLevels slLevel in m_lstStockLevels)
                {
                    if (slLevel.LevelID == m_objSelectedStocktake.LevelID)
                    {
                        objStockItem = (from i in m_lstStockItems where i.ItemID == slLevel.ItemID select i).FirstOrDefault();

                        if (objStockItem != null)
                        {
                            blnStockFound = true;

                            this.Location = slLevel.Location.ToString();
                            this.Description = objStockItem.Description;
                            // A promotional item gets a " P" suffix, so a price of 4.5 shows as
                            // "4.5 P".
                            this.Price = objStockItem.Price.ToString() + (objStockItem.IsPromotion ? " P" : "");
                            this.Quantity = slLevel.Count.ToString();
                        }

                        // The method returns at the first level with a matching LevelID, even if
                        // its item was not found. The "Invalid Stock Level Item!" alert therefore
                        // only shows when no cached level has that LevelID.
                        return;
                    }
                }

                if (!blnStockFound)
                {
                    CoreMethods.DisplayAlert("Alert", "Invalid Stock Level Item!", "Ok");
                }
            }
            catch (Exception x)
            {
                CoreMethods.DisplayAlert("Error", x.Message, "Ok");
            }
        }
        /// <summary>
        /// Initialise
        /// </summary>
        /// <param name="initData"></param>
        public override void Init(object initData)
        {
            base.Init(initData);
            this.ScreenFinished();
        }
        /// <summary>
        /// When page is appearing.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void ViewIsAppearing(object sender, System.EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            LoadHistory();
        }

        /// <summary>
        /// Reloads only when the sync reports that the data needs reloading; otherwise the list
        /// stays as it is.
        /// </summary>
        protected override void OnSyncCompleted(bool blnReloadRequired)
        {
            if (blnReloadRequired)
                LoadHistory();
        }
        #endregion


    }
}
