// Stand-in for FreshMvvm's FreshBasePageModel (the FreshMvvm package is not served here): the
// members RetailMobility's page models use, written from those callers.
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace FreshMvvm
{
    /// <summary>
    /// Base of every page model: change notification, the page it drives, its core methods and
    /// the page's appearing and disappearing.
    /// </summary>
    public class FreshBasePageModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The page bound to this page model.
        /// </summary>
        public Page CurrentPage { get; set; }

        /// <summary>
        /// Alerts and navigation by page model.
        /// </summary>
        public PageModelCoreMethods CoreMethods { get; set; }

        /// <summary>
        /// The page model that pushed this one; it gets the data this one returns on pop.
        /// </summary>
        public FreshBasePageModel PreviousPageModel { get; set; }

        /// <summary>
        /// Called once the page is resolved and bound, with the data it was pushed with.
        /// </summary>
        public virtual void Init(object initData)
        {
        }

        /// <summary>
        /// Called when a page model pushed from this one pops with data.
        /// </summary>
        public virtual void ReverseInit(object returnedData)
        {
        }

        protected virtual void ViewIsAppearing(object sender, EventArgs e)
        {
        }

        protected virtual void ViewIsDisappearing(object sender, EventArgs e)
        {
        }

        protected void RaisePropertyChanged([CallerMemberName] string strPropertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(strPropertyName));
        }

        /// <summary>
        /// Forwards the page's Appearing and Disappearing events to this page model.
        /// </summary>
        internal void WireEvents(Page pgPage)
        {
            pgPage.Appearing += (sender, e) => ViewIsAppearing(sender, e);
            pgPage.Disappearing += (sender, e) => ViewIsDisappearing(sender, e);
        }
    }
}
