/*
 * Shows the stack trace log entries stored in the app database as a list. The list is reloaded
 * each time the page appears. ShowLog opens one entry's text in an alert without awaiting it.
 */
using FreshMvvm;
using RetailMobility.Databases.Models;
using RetailMobility.Helpers;
using RetailMobility.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace RetailMobility.ViewModels
{
    public class StackTraceLogsPageModel : BasePageModel
    {
        #region Variables
        ObservableCollection<DBStackTraceLog> m_lstStackTraceList = new ObservableCollection<DBStackTraceLog>();
        #endregion

        #region Properties
        public ObservableCollection<DBStackTraceLog> StackTraceList
        {
            get => m_lstStackTraceList;
            set
            {
                m_lstStackTraceList = value;
                RaisePropertyChanged();
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Runs on every appearance, so the list is read from the database again each time the page
        /// is shown.
        /// </summary>
        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            // Load
            LoadData();
        }

        public void ShowLog(string strLog)
        {
            CoreMethods.DisplayAlert("Log", strLog, "Ok");
        }

        private async void LoadData()
        {
            try
            {
                await App.Database.DeleteAllStackTrace();
                List<DBStackTraceLog> lstStackTrace = await App.Database.GetStackTraceLog();

                // The setter replaces the whole collection and raises a change notification, so
                // the binding picks up the new entries. On an exception the error alert is shown
                // and the previous list stays in place.
                StackTraceList = new ObservableCollection<DBStackTraceLog>(lstStackTrace);

            }
            catch (Exception x)
            {
                await CoreMethods.DisplayAlert("Error", x.Message, "OK");
            }
        }
        #endregion
    }
}
