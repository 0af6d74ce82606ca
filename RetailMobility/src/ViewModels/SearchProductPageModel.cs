/*
 * Keeps the full product list from the database and exposes a filtered copy for the page. An empty
 * or whitespace query shows every product; any other text keeps the products whose description
 * contains it, ignoring case. The list reloads each time the view appears and after a sync that
 * needs a reload, and each reload also clears the search text. Choosing a product pops this page
 * and passes that product back to the page that opened it.
 */
using RetailMobility.Databases.Models;
using RetailMobility.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace RetailMobility.ViewModels
{
    public class SearchProductPageModel : BasePageModel
    {
        private string m_strSearchText = string.Empty;
        /// <summary>
        /// The unfiltered source; each search builds ProductList anew from it, so filtering never
        /// drops items for later searches.
        /// </summary>
        private List<DBProduct> m_lstProducts = new List<DBProduct>();
        /// <summary>
        /// Replaced rather than edited on each search, so anything bound to it gets one change
        /// notification per search.
        /// </summary>
        private ObservableCollection<DBProduct> m_lstProductList = new ObservableCollection<DBProduct>();

        public string SearchText
        {
            get { return m_strSearchText; }
            set
            {
                if (!Object.Equals(m_strSearchText, value))
                {
                    m_strSearchText = value;
                    RaisePropertyChanged("SearchText");
                }
            }
        }

        public ObservableCollection<DBProduct> ProductList
        {
            get { return m_lstProductList; }
            set
            {
                m_lstProductList = value;
                RaisePropertyChanged("ProductList");
            }
        }

        /// <summary>
        /// ToLower uses the current culture on both sides; for example, "Milk" becomes "milk" and
        /// matches a description such as "Full Cream MILK 2L". A null Description throws, and the
        /// catch alerts and leaves the previous list in place. The query comes in as the argument;
        /// SearchText is not read here.
        /// </summary>
        public void SearchProducts(string strSearchText)
        {
            ScreenLoading("Searching...", true);
            try
            {
                if (string.IsNullOrWhiteSpace(strSearchText))
                {
                    ProductList = new ObservableCollection<DBProduct>(m_lstProducts);
                }
                else
                {
                    strSearchText = strSearchText.ToLower();

                    List<DBProduct> results = (from i in m_lstProducts
                                               where i.Description.ToLower().Contains(strSearchText)
                                               select i).ToList();
                    ProductList = new ObservableCollection<DBProduct>(results);
                }
            }
            catch (Exception ex)
            {
                this.CoreMethods.DisplayAlert("Error", ex.Message, "Ok");
            }
            finally
            {
                ScreenFinished();
            }
        }

        /// <summary>
        /// The chosen product, possibly null, is handed through PopPageModel to the ReverseInit of
        /// the page that opened this one.
        /// </summary>
        public async void SelectProduct(DBProduct objProduct)
        {
            ScreenLoading("Loading...", true);
            try
            {
                await this.CoreMethods.PopPageModel(objProduct);
            }
            catch (Exception ex)
            {
                await CoreMethods.DisplayAlert("Error", ex.Message, "Ok");
            }
            finally
            {
                ScreenFinished();
            }
        }

        public override void Init(object initData)
        {
            base.Init(initData);

            ScreenFinished();
        }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            PopulateProducts();
        }

        protected override void OnSyncCompleted(bool blnReloadRequired)
        {
            base.OnSyncCompleted(blnReloadRequired);
            if (blnReloadRequired)
            {
                PopulateProducts();
            }
        }

        /// <summary>
        /// Clearing SearchText and resetting ProductList together keeps the shown list matching the
        /// empty query.
        /// </summary>
        private async void PopulateProducts()
        {
            ScreenLoading("Loading...", true);
            try
            {
                m_lstProducts = await App.Database.GetProducts();
                SearchText = string.Empty;
                ProductList = new ObservableCollection<DBProduct>(m_lstProducts);
            }
            catch (Exception ex)
            {
                await this.CoreMethods.DisplayAlert("Error", ex.Message, "OK");
            }
            finally
            {
                ScreenFinished();
            }
        }
    }
}
