// Stand-in for the Android screen and touch input: prints the shown page as text (title, toolbar,
// then each visible element in order, interactive ones numbered) and carries out taps, typing and
// toggles on the numbered elements, as the Xamarin.Forms Android renderers would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using RetailMobility.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace RetailMobility.Host
{
    /// <summary>
    /// The screen of the host device.
    /// </summary>
    public class ScreenRenderer
    {
        private readonly HostDevice m_hdHost;
        private readonly HashSet<VisualElement> m_hsHooked = new HashSet<VisualElement>();
        private readonly List<(object objItem, bool blnEnabled, Action actTap)> m_lstItems = new List<(object, bool, Action)>();
        private VisualElement m_veFocused;
        private int m_intImages;

        public ScreenRenderer(HostDevice hdHost)
        {
            m_hdHost = hdHost;
        }

        /// <summary>
        /// Lets the app focus the page's views, as a platform view takes focus on request.
        /// </summary>
        public void Hook(Element eRoot)
        {
            foreach (Element eElement in Descendants(eRoot))
            {
                if (eElement is VisualElement veElement && m_hsHooked.Add(veElement))
                {
                    veElement.FocusChangeRequested += (sender, e) =>
                    {
                        e.Result = veElement.IsEnabled;
                        if (e.Result)
                            SetFocus(veElement, e.Focus);
                    };
                }
            }
        }

        private static IEnumerable<Element> Descendants(Element eRoot)
        {
            yield return eRoot;
            foreach (Element eChild in eRoot.LogicalChildren)
                foreach (Element eDescendant in Descendants(eChild))
                    yield return eDescendant;
        }

        private void SetFocus(VisualElement veElement, bool blnFocus)
        {
            if (blnFocus && m_veFocused != veElement)
            {
                if (m_veFocused != null)
                    ((IVisualElementController)m_veFocused).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
                m_veFocused = veElement;
            }
            ((IVisualElementController)veElement).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, blnFocus);
        }

        /// <summary>
        /// The page as text, numbering what can be tapped, typed into or toggled.
        /// </summary>
        public string Render(Page pgPage)
        {
            m_lstItems.Clear();
            var sbScreen = new StringBuilder();
            if (pgPage == null)
                return "(no page)" + Environment.NewLine;

            Hook(pgPage);

            View vTitleView = NavigationPage.GetTitleView(pgPage);
            // Of a title view only its labels' text is shown, where Android draws the whole view.
            string strTitle = vTitleView != null ? string.Join(" ", Descendants(vTitleView).OfType<Label>().Select(l => l.Text)) : pgPage.Title;
            sbScreen.AppendLine("== " + strTitle + " ==");

            foreach (ToolbarItem tiItem in pgPage.ToolbarItems)
                AddLine(sbScreen, tiItem, true, "toolbar: " + tiItem.Text, () => ((IMenuItemController)tiItem).Activate());

            Walk(pgPage, true, sbScreen);
            return sbScreen.ToString();
        }

        private void AddLine(StringBuilder sbScreen, object objItem, bool blnEnabled, string strText, Action actTap)
        {
            m_lstItems.Add((objItem, blnEnabled, actTap));
            sbScreen.AppendLine("[" + m_lstItems.Count + "] " + strText + (blnEnabled ? string.Empty : " (disabled)"));
        }

        private void Walk(Element eElement, bool blnEnabled, StringBuilder sbScreen)
        {
            if (eElement is VisualElement veElement)
            {
                if (!veElement.IsVisible)
                    return;
                blnEnabled &= veElement.IsEnabled;
            }

            switch (eElement)
            {
                case Label lblLabel:
                    if (!string.IsNullOrEmpty(lblLabel.Text))
                        sbScreen.AppendLine(lblLabel.Text);
                    return;
                case Entry enEntry:
                    AddLine(sbScreen, enEntry, blnEnabled, "entry: \"" + enEntry.Text + "\"" + (enEntry.IsFocused ? " (focused)" : string.Empty), () => SetFocus(enEntry, true));
                    return;
                case Button btnButton:
                    AddLine(sbScreen, btnButton, blnEnabled, "button: " + btnButton.Text, () => btnButton.SendClicked());
                    return;
                case Switch swSwitch:
                    AddLine(sbScreen, swSwitch, blnEnabled, "switch: " + (swSwitch.IsToggled ? "on" : "off"), () => swSwitch.IsToggled = !swSwitch.IsToggled);
                    return;
                case Image imgImage:
                    sbScreen.AppendLine("image: " + SaveImage(imgImage.Source));
                    return;
                case ProgressBar pbProgress:
                    sbScreen.AppendLine("progress: " + (int)(pbProgress.Progress * 100) + "%");
                    return;
                case ActivityIndicator _:
                    return;
                case ListView lvList:
                    WalkList(lvList, blnEnabled, sbScreen);
                    return;
                case TableView tvTable:
                    foreach (TableSection tsSection in tvTable.Root)
                    {
                        sbScreen.AppendLine("-- " + tsSection.Title + " --");
                        // Only view cells are shown here, so text, switch, entry and image cells
                        // in a table are left out, unlike the Android renderer, which draws every
                        // cell.
                        foreach (Cell cCell in tsSection)
                            if (cCell is ViewCell vcCell)
                                Walk(vcCell.View, blnEnabled, sbScreen);
                    }
                    return;
                case View vRow when vRow.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
                    string strCells = string.Join(" | ", Descendants(vRow).OfType<Label>().Select(l => l.Text));
                    // Only the first tap recognizer fires, and its tap count is ignored, whereas
                    // Android fires each tap recognizer whose count matches the taps.
                    var tgrTap = vRow.GestureRecognizers.OfType<TapGestureRecognizer>().First();
                    AddLine(sbScreen, vRow, blnEnabled, "row: " + strCells, () => tgrTap.SendTapped(vRow));
                    return;
            }

            foreach (Element eChild in eElement.LogicalChildren)
                Walk(eChild, blnEnabled, sbScreen);
        }

        private void WalkList(ListView lvList, bool blnEnabled, StringBuilder sbScreen)
        {
            var tilItems = ((ITemplatedItemsView<Cell>)lvList).TemplatedItems;
            for (int intIndex = 0; intIndex < tilItems.Count; intIndex++)
            {
                Cell cCell = tilItems[intIndex];
                string strText = cCell is TextCell tcCell ? tcCell.Text + " - " + tcCell.Detail : cCell.BindingContext?.ToString();
                int intThisIndex = intIndex;
                // Every row of the list is numbered and tappable whatever the cell's own
                // IsEnabled, while on Android a disabled cell takes no tap.
                AddLine(sbScreen, cCell, blnEnabled, "row: " + strText, () => lvList.NotifyRowTapped(intThisIndex, cCell));
            }
        }

        /// <summary>
        /// Saves what an image shows to a PNG file beside the database and answers its path.
        /// </summary>
        private string SaveImage(ImageSource isSource)
        {
            // Only stream sources are saved, so file, URI and font images show as none here, where
            // Android would load and draw them.
            if (!(isSource is StreamImageSource sisSource) || sisSource.Stream == null)
                return "(none)";

            using (Stream sImage = sisSource.Stream(CancellationToken.None).Result)
            {
                if (sImage == null)
                    return "(none)";

                string strFolder = Path.Combine(Globals.AppDataPath, "screen");
                Directory.CreateDirectory(strFolder);
                string strFile = Path.Combine(strFolder, "image" + (++m_intImages) + ".png");
                using (FileStream fsFile = File.Create(strFile))
                    sImage.CopyTo(fsFile);
                return strFile;
            }
        }

        private bool TryGetItem(int intNumber, out (object objItem, bool blnEnabled, Action actTap) tplItem)
        {
            tplItem = default;
            if (intNumber < 1 || intNumber > m_lstItems.Count)
            {
                m_hdHost.Log("no item " + intNumber + " on the screen");
                return false;
            }
            tplItem = m_lstItems[intNumber - 1];
            if (!tplItem.blnEnabled)
            {
                m_hdHost.Log("item " + intNumber + " is disabled");
                return false;
            }
            return true;
        }

        public void Tap(int intNumber)
        {
            if (TryGetItem(intNumber, out var tplItem))
                tplItem.actTap();
        }

        /// <summary>
        /// Focuses the entry and sets its text, then completes it (the keypad's Enter) unless told not
        /// to.
        /// </summary>
        public void Type(int intNumber, string strText, bool blnComplete)
        {
            if (!TryGetItem(intNumber, out var tplItem))
                return;
            if (!(tplItem.objItem is Entry enEntry))
            {
                m_hdHost.Log("item " + intNumber + " is not an entry");
                return;
            }

            SetFocus(enEntry, true);
            enEntry.Text = strText;
            if (blnComplete)
                enEntry.SendCompleted();
        }

        public void Toggle(int intNumber)
        {
            if (!TryGetItem(intNumber, out var tplItem))
                return;
            if (tplItem.objItem is Switch)
                tplItem.actTap();
            else
                m_hdHost.Log("item " + intNumber + " is not a switch");
        }
    }
}
