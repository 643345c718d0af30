/*
 * Lets the user pick an inspection for a site, fill in its items and save the answers. The
 * constructor requests the inspection list. HandleReturn loads it into cbInspections and selects
 * one. Changing the selection requests that inspection's items, and HandleItems turns the XML
 * reply into one Grid row per item in mainPanel. Save_Tapped reads each row's control back by its
 * row number and builds a save URL. The URL is sent with HandleSave as the callback, or queued in
 * Application properties when offline. szInspectionRows, items and cbInspections.SelectedIndex are
 * shared by all of these steps and must refer to the same list.
 */
using CleaningManager.BaseClasses;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CleaningManager.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class inspections : ContentPage
    {
        /// <summary>
        /// Passed to the server as nID when items are loaded and as nNameID when an inspection is
        /// saved.
        /// </summary>
        private string m_szID = "";
        /// <summary>
        /// Passed to every server call and decides whether Save_Tapped sends the result or queues
        /// it.
        /// </summary>
        bool m_bOffline;

        /// <summary>
        /// One inspection item as read from the server reply. row is its position among the rows
        /// shown in mainPanel, and Save_Tapped uses it to find the row's input control.
        /// </summary>
        private class insp
        {
            public string description = "";
            public List<opts> options;
            /// <summary>
            /// Filled from LASTSELECTION; it pre-fills the Entry text or picks the matching Picker
            /// option.
            /// </summary>
            public string lastOption = "";
            /// <summary>
            /// "1" gives the item a Picker; any other value, including empty, gives it an Entry.
            /// </summary>
            public string dropDown = "";
            public string selectedOption = "";
            public string id = "";
            public string evalid = "";
            public int row;
        }
        private class opts
        {
            public string description = "";
            public string id = "";
        }

        /// <summary>
        /// Replaced on each parsed items reply and holds every ITEM in it, including those of other
        /// inspections, which get no row.
        /// </summary>
        List<insp> items = new List<insp>();

        /// <summary>
        /// szID and szSite come from the caller. szSite is only shown on screen.
        /// </summary>
        public inspections(string szID, string szSite, bool bOffline)
        {
            m_bOffline = bOffline;
            InitializeComponent();
            if(bOffline)
                lblOffline.BackgroundColor = Color.Red;
            else
                lblOffline.BackgroundColor = Color.White;
            BrandPage();
            m_szID = szID;
            lblSite.Text = szSite;
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);

            // The reply goes to HandleReturn, which fills the inspection picker.
            App.mp.CallServerFunctionRetry("CMInspections?nID=0", false, this.HandleReturn, true, "TCMInspections", m_bOffline);
        }

        /// <summary>
        /// Uses the name and hex colour held on App.mp. Color.FromHex receives m_szColour as it is.
        /// </summary>
        public void BrandPage()
        {
            lblCompany.Text = App.mp.m_szName;
            btnSave.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        }

        /// <summary>
        /// Shows a fixed alert whatever is in fd and returns true.
        /// </summary>
        public bool HandleFail(FailData fd)
        {
            DisplayAlert("Communications Problem", "Server not found", "Close");

            return true;
        }

        /// <summary>
        /// Each row holds the inspection's display name at [0] and its id at [1]. Indexes match
        /// cbInspections items because both come from the same loop.
        /// </summary>
        string[][] szInspectionRows;

        public bool HandleReturn(string szIn)
        {
            if(szIn != null)
            {
                // Assigned before any SelectedIndex change, so cbInspections_SelectedIndexChanged
                // finds the rows when it runs.
                szInspectionRows = App.mp.getReturnedRows(szIn);
                int n = 0;
                string szLastInspection = "";
                // "Inspection" holds the id chosen last time and is written by
                // cbInspections_SelectedIndexChanged, so the picker reopens on that inspection.
                if (Application.Current.Properties.ContainsKey("Inspection"))
                    szLastInspection = Application.Current.Properties["Inspection"] as string;
                foreach (string[] rws in szInspectionRows)
                {
                    cbInspections.Items.Add(rws[0]);
                    // If several rows carry the stored id, the last of them ends up selected.
                    if (szLastInspection == rws[1])
                        cbInspections.SelectedIndex = n;
                    n++;
                }
                // Falls back to the first inspection when no row matched the stored id. With an
                // empty list nothing is selected and Save_Tapped does nothing.
                if (cbInspections.Items.Count > 0 && cbInspections.SelectedIndex < 0)
                {
                    cbInspections.SelectedIndex = 0;
                }
            }

            return true;
        }

        private void Back_Tapped(object sender, EventArgs ea)
        {
            Navigation.PopAsync();
        }

        private void Save_Tapped(object sender, EventArgs ea)
        {
            // Nothing can be saved until the inspection list has loaded and one is chosen.
            if (szInspectionRows == null || cbInspections.SelectedIndex < 0)
                return;

            string szItems = "";

            foreach(insp it in items)
            {
                // Only items of the selected inspection are saved; the others in items have no
                // Grid row.
                if (it.evalid == szInspectionRows[cbInspections.SelectedIndex][1])
                {
                    string szResult = "";
                    int n = 0;
                    // n counts mainPanel children in order. This works only because HandleItems
                    // adds nothing but one Grid per shown item and numbers them with the same
                    // count. Adding any other view to mainPanel would shift this match.
                    foreach (View chd in mainPanel.Children)
                    {
                        if (chd.GetType() == typeof(Grid))
                        {
                            if (n == it.row)
                            {
                                Grid gr = (Grid)chd;
                                foreach (View v in gr.Children)
                                {
                                    // The Grid holds a Label and a single input, so only one of
                                    // these two branches sets szResult.
                                    if (v.GetType() == typeof(Entry))
                                    {
                                        Entry en = (Entry)v;
                                        szResult = en.Text;
                                    }
                                    if (v.GetType() == typeof(Picker))
                                    {
                                        Picker pk = (Picker)v;
                                        szResult = (string)pk.SelectedItem;
                                    }

                                }
                            }
                        }
                        n++;
                    }
                    // Each item adds three encrypted fields joined by ":::" and ended by ";;;".
                    // For example, items Floor/Clean/7 and Bins/Empty/9 give
                    // Enc(Floor):::Enc(Clean):::Enc(7);;;Enc(Bins):::Enc(Empty):::Enc(9);;;.
                    szItems = szItems + App.Encrypt(it.description) + ":::" + App.Encrypt(szResult) + ":::" + App.Encrypt(it.id) + ";;;";
                }
            }

            // phonetime is the device's local time in 24-hour form, such as 2000-01-31 14:05:09.
            // The id and name of the inspection come from the same szInspectionRows row.
            string szUrl = "CMInspectionSave?phonetime=" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                + "&nNameID=" + m_szID
                + "&name=" + App.Encrypt(App.mp.m_szLastUser)
                + "&nEvalID=" + szInspectionRows[cbInspections.SelectedIndex][1]
                + "&eval=" + App.Encrypt(szInspectionRows[cbInspections.SelectedIndex][0])
                + "&nOptID=0&EvalItems=" + szItems;

            // Offline saves are not sent here. The full URL is appended to "SaveInspection" with
            // "%%%" after it, so several queued saves can be split apart later.
            if (m_bOffline)
            {
                string szSaveInspection = "";
                if (Application.Current.Properties.ContainsKey("SaveInspection"))
                    szSaveInspection = Application.Current.Properties["SaveInspection"] as string;
                szSaveInspection = szSaveInspection + szUrl + "%%%";
                Application.Current.Properties["SaveInspection"] = szSaveInspection;
                DisplayAlert("Inspection", "Off-line Inspection Saved", "OK");
            }
            else
            {
                // HandleSave shows the outcome and then reloads the items.
                App.mp.CallServerFunctionRetry(szUrl, false, this.HandleSave, true, null, m_bOffline);
            }
        }

        /// <summary>
        /// Requests the filled items of the newly chosen inspection and remembers its id for the
        /// next time the page opens.
        /// </summary>
        private void cbInspections_SelectedIndexChanged(object sender, System.EventArgs ea)
        {
            if (szInspectionRows != null && szInspectionRows.Length > 0)
            {
                if (cbInspections.SelectedIndex >= 0) {
                    App.mp.CallServerFunctionRetry("CMInspectionItemsFilled?nID=" + m_szID + "&nEvalID=" + szInspectionRows[cbInspections.SelectedIndex][1], false, this.HandleItems, true, "TCMInspectionItemsFilled", m_bOffline);
                    Application.Current.Properties["Inspection"] = szInspectionRows[cbInspections.SelectedIndex][1];
                }
            }
        }

        public bool HandleSave(string szIn)
        {
            // A null reply or one shorter than two characters shows no alert, but the items are
            // still reloaded below.
            if(szIn != null && szIn.Length >= 2)
            {
                // Only a reply that starts with "OK" counts as success; any other text shows the
                // failure alert.
                if(szIn.Substring(0,2) == "OK")
                {
                    DisplayAlert("Inspection", "Inspection successfully downloaded", "Close");
                }
                else
                {
                    DisplayAlert("Communications Problem", "Inspection download failed", "Close");
                }
            }

            // Reloads the items after the save so that the rows are rebuilt from the server's
            // reply.
            if (szInspectionRows != null && szInspectionRows.Length > 0 && cbInspections.SelectedIndex >= 0)
            {
                App.mp.CallServerFunctionRetry("CMInspectionItemsFilled?nID=" + m_szID + "&nEvalID=" + szInspectionRows[cbInspections.SelectedIndex][1], false, this.HandleItems, true, "TCMInspectionItemsFilled", m_bOffline);
            }

            return true;
        }

        /// <summary>
        /// Rebuilds mainPanel from the items reply. A null reply leaves the panel and items as they
        /// were.
        /// </summary>
        public bool HandleItems(string szIn)
        {
            if (szIn != null)
            {
                // The panel is cleared before the "</ITEMS>" check. If the tag is missing, the
                // panel stays empty while items keeps its previous list.
                mainPanel.Children.Clear();
                int n = szIn.IndexOf("</ITEMS>");
                if (n != -1)
                {
                    // n + 8 keeps the eight characters of "</ITEMS>" itself and drops anything
                    // after it, so XDocument.Parse sees only the ITEMS element.
                    szIn = szIn.Substring(0, n + 8);
                    var xml = XDocument.Parse(szIn);

                    IEnumerable<XElement> descendants = xml.Descendants();
                    // The first element of the document is its root. root.Descendants() visits
                    // nested OPTIONS and OPTION elements too, but only ITEM elements are acted on.
                    var root = descendants.ElementAt(0);
                    IEnumerable<XElement> children = root.Descendants();
                    items = new List<insp>();
                    string szDate = "", szBy = "";
                    int cnt = 0;
                    foreach (XElement xe in children)
                    {
                        // The root attributes are read inside the loop, so a root with no child
                        // elements leaves both values empty and lblLast shows " - ".
                        foreach (XAttribute xa in root.Attributes())
                        {
                            if (xa.Name == "LASTDATE")
                                szDate = xa.Value;
                            if (xa.Name == "LASTSTAFF")
                                szBy = xa.Value;
                        }

                        if (xe.Name == "ITEM")
                        {
                            insp i = new insp();
                            // Added before the inspection check, so items also holds items whose
                            // evalid does not match; Save_Tapped skips them by the same test.
                            items.Add(i);
                            foreach (XAttribute xa in xe.Attributes())
                            {
                                if (xa.Name == "DESCRIPTION")
                                    i.description = xa.Value;
                                if (xa.Name == "ID")
                                    i.id = xa.Value;
                                if (xa.Name == "EVALID")
                                    i.evalid = xa.Value;
                                if (xa.Name == "DROPDOWN")
                                    i.dropDown = xa.Value;
                                if (xa.Name == "LASTSELECTION")
                                    i.lastOption = xa.Value;
                            }

                            // Only items of the selected inspection get a row. cnt advances only
                            // here, so row equals the Grid's index in mainPanel.
                            if (i.evalid == szInspectionRows[cbInspections.SelectedIndex][1])
                            {
                                Grid gr = new Grid();
                                gr.Margin = new Thickness(0);
                                gr.ColumnSpacing = 0;
                                gr.RowDefinitions.Add(new RowDefinition());
                                // Two equal star columns: the description on the left and the
                                // input on the right.
                                for (int nn = 0; nn < 2; nn++)
                                {
                                    ColumnDefinition cl = new ColumnDefinition();

                                    cl.Width = new GridLength(1, GridUnitType.Star);
                                    gr.ColumnDefinitions.Add(cl);
                                }

                                Label lb = new Label();
                                lb.VerticalTextAlignment = TextAlignment.Center;
                                lb.HorizontalTextAlignment = TextAlignment.Start;
                                lb.Text = i.description;
                                gr.Children.Add(lb, 0, 0);
                                if (i.dropDown == "1")
                                {
                                    Picker pk = new Picker();

                                    // Options are taken from OPTION elements under any OPTIONS
                                    // element inside the item. An OPTION without DESCRIPTION adds
                                    // an empty entry.
                                    foreach (XElement chd2 in xe.Descendants())
                                    {
                                        if (chd2.Name == "OPTIONS")
                                        {
                                            foreach (XElement chd3 in chd2.Descendants())
                                            {
                                                if (chd3.Name == "OPTION")
                                                {
                                                    string szOpt = "";
                                                    foreach (XAttribute xa in chd3.Attributes())
                                                    {
                                                        if (xa.Name == "DESCRIPTION")
                                                            szOpt = xa.Value;
                                                    }
                                                    pk.Items.Add(szOpt);

                                                    // An empty lastOption never preselects, so a blank
                                                    // option is not chosen by default.
                                                    if (i.lastOption == szOpt && szOpt != "")
                                                        pk.SelectedItem = szOpt;
                                                }
                                            }
                                        }
                                    }
                                    gr.Children.Add(pk, 1, 0);
                                }
                                else
                                {
                                    Entry en = new Entry();

                                    // A free-text item starts with its last recorded value, which
                                    // Save_Tapped sends again unless the user edits it.
                                    en.Text = i.lastOption;
                                    gr.Children.Add(en, 1, 0);
                                }
                                mainPanel.Children.Add(gr);
                                i.row = cnt;
                                cnt++;
                            }
                        }
                    }
                    // Shows the root's LASTDATE and LASTSTAFF values, joined as "date - staff".
                    lblLast.Text = szDate + " - " + szBy;
                }

            }

            return true;
        }
    }
}
