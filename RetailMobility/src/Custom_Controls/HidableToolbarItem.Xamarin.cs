/*
 * Adds a bindable IsVisible property to a toolbar item; changing it adds the item to, or removes
 * it from, its parent ContentPage's toolbar on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace RetailMobility.Custom_Controls
{
	class HidableToolbarItem : ToolbarItem
	{
		/// <summary>
		/// Defaults to true, and the callback runs only when the stored value actually changes.
		/// </summary>
		public static BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(HidableToolbarItem), defaultValue: true, propertyChanged: OnIsVisibleChanged, defaultBindingMode: BindingMode.OneWay);
		public bool IsVisible
		{
			get { return (bool)GetValue(IsVisibleProperty); }
			set { SetValue(IsVisibleProperty, value); }
		}
		private static void OnIsVisibleChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var htiControl = bindable as HidableToolbarItem;
			var cpParent = htiControl.Parent as ContentPage;
			var blnIsVisible = (bool)newValue;
			// Nothing happens when the item's parent is not a ContentPage.
			if (htiControl != null && cpParent != null)
			{
				// The Contains checks keep the item from being added twice or removed when it is
				// absent.
				if (blnIsVisible && !cpParent.ToolbarItems.Contains(htiControl))
				{
					Device.BeginInvokeOnMainThread(() => { cpParent.ToolbarItems.Add(htiControl); });
				}
				else if (!blnIsVisible && cpParent.ToolbarItems.Contains(htiControl))
				{
					Device.BeginInvokeOnMainThread(() => { cpParent.ToolbarItems.Remove(htiControl); });
				}
			}
		}
	}
}
