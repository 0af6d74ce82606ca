// Stand-in for FreshMvvm's page model core methods (the FreshMvvm package is not served here):
// alerts and navigation by page model, as RetailMobility's page models call them.
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FreshMvvm
{
    /// <summary>
    /// Alerts on the page model's page, and push and pop by page model on its navigation.
    /// </summary>
    public class PageModelCoreMethods
    {
        private readonly Page m_pgPage;
        private readonly FreshBasePageModel m_pmPageModel;

        public PageModelCoreMethods(Page pgPage, FreshBasePageModel pmPageModel)
        {
            m_pgPage = pgPage;
            m_pmPageModel = pmPageModel;
        }

        public Task DisplayAlert(string strTitle, string strMessage, string strCancel)
        {
            return m_pgPage.DisplayAlert(strTitle, strMessage, strCancel);
        }

        public Task<bool> DisplayAlert(string strTitle, string strMessage, string strAccept, string strCancel)
        {
            return m_pgPage.DisplayAlert(strTitle, strMessage, strAccept, strCancel);
        }

        /// <summary>
        /// Resolves the page of page model T and pushes it on this page's navigation.
        /// </summary>
        public async Task PushPageModel<T>(bool blnAnimate = true) where T : FreshBasePageModel
        {
            Page pgPage = FreshPageModelResolver.ResolvePageModel<T>();
            ((FreshBasePageModel)pgPage.BindingContext).PreviousPageModel = m_pmPageModel;
            await m_pgPage.Navigation.PushAsync(pgPage, blnAnimate);
        }

        /// <summary>
        /// Pops this page and hands the data to the page model that pushed it.
        /// </summary>
        public async Task PopPageModel(object objData, bool blnAnimate = true)
        {
            await m_pgPage.Navigation.PopAsync(blnAnimate);
            m_pmPageModel.PreviousPageModel?.ReverseInit(objData);
        }
    }
}
