// Stand-in for FreshMvvm's FreshPageModelResolver (the FreshMvvm package is not served here):
// finds the page of a page model by name and binds the two.
using System;
using Xamarin.Forms;

namespace FreshMvvm
{
    /// <summary>
    /// Maps XxxPageModel in a .ViewModels namespace to XxxPage in the .Views namespace beside it.
    /// </summary>
    public static class FreshPageModelResolver
    {
        public static Page ResolvePageModel<T>(object objInitData = null) where T : FreshBasePageModel
        {
            Type tPageModel = typeof(T);
            string strPageName = tPageModel.FullName.Replace(".ViewModels.", ".Views.").Replace("PageModel", "Page");
            Type tPage = tPageModel.Assembly.GetType(strPageName);
            if (tPage == null)
                throw new InvalidOperationException("No page found for " + tPageModel.FullName + " (looked for " + strPageName + ")");

            FreshBasePageModel pmPageModel = (FreshBasePageModel)Activator.CreateInstance(tPageModel);
            Page pgPage = (Page)Activator.CreateInstance(tPage);

            pmPageModel.CurrentPage = pgPage;
            pmPageModel.CoreMethods = new PageModelCoreMethods(pgPage, pmPageModel);
            pmPageModel.WireEvents(pgPage);
            pgPage.BindingContext = pmPageModel;
            pmPageModel.Init(objInitData);

            return pgPage;
        }
    }
}
