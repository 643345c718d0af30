/*
 * Lets the user pick a client from server data and open inspections or reports for it. The
 * constructor disables both buttons and requests CMSiteData. Its HandleReturn callback fills the
 * picker, reselects the client saved under the "Client" property and enables the buttons. Each
 * selection change saves the client ID and chains two requests: HandleGeneral fills lblNotes, then
 * asks for full notes that HandleFullNotes renders in lblFullNotes. The static m_cbClients exposes
 * the picker to TapImageC, whose tap opens a pickersearch page on it.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CleaningManager.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public class TapImageC : Image
	{
		public TapImageC()
		{ 
			var tapGestureRecognizer = new TapGestureRecognizer();
		    // Depends on clients.m_cbClients having been set by a clients constructor before the
		    // tap.
		    tapGestureRecognizer.Tapped += (s,e) => {Navigation.PushAsync(new pickersearch(clients.m_cbClients));};
		    GestureRecognizers.Add(tapGestureRecognizer);
		}
	}

    public partial class clients : ContentPage
    {
		/// <summary>
		/// Static so that TapImageC, which holds no page reference, can reach the picker; each
		/// newly constructed clients page overwrites it.
		/// </summary>
		public static Picker m_cbClients;

        /// <summary>
        /// Rows from CMSiteData: column 0 is the name added to the picker, and column 1 is the
        /// client ID used in requests and saved as "Client". Rows are added in picker order, so
        /// SelectedIndex indexes this array directly.
        /// </summary>
        private string[][] szClientRows;
        /// <summary>
        /// Passed to every server call and to inspections; when true the reports button is hidden
        /// and the offline label is red.
        /// </summary>
        private bool m_bOffline;
        public clients(bool bOffline)
        {
            m_bOffline = bOffline;
            InitializeComponent();
            // Kept disabled until HandleReturn has loaded rows.
            btnInspections.IsEnabled = false;
            btnReports.IsEnabled = false;
			if(bOffline)
            {
                lblOffline.BackgroundColor = Color.Red;
			} else
            {
                lblOffline.BackgroundColor = Color.White;
            }
			BrandPage();
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);
            if(m_bOffline)
            {
                btnReports.IsVisible = false;
            }
            // The reply goes to HandleReturn, which fills the picker.
            App.mp.CallServerFunctionRetry("CMSiteData", false, HandleReturn, true, "TCMSiteData", m_bOffline);
			m_cbClients = cbClients;
        }

		public void BrandPage()
		{
			lblCompany.Text = App.mp.m_szName;
			btnInspections.BackgroundColor = Color.FromHex(App.mp.m_szColour);
			btnReports.BackgroundColor = Color.FromHex(App.mp.m_szColour);
			btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
		}

		public bool HandleFail(FailData fd)
        {
            DisplayAlert ("Communications Problem", "Server not found", "Close");
            return true;
        }

        public bool HandleReturn(String szIn)
        {
            if(szIn != null)
            {
                szClientRows = App.mp.getReturnedRows(szIn);
                int nCount = 0;
                string szLastClient = "";
                if(Application.Current.Properties.ContainsKey("Client")) // Try and find the last saved objects
                {
                    szLastClient = Application.Current.Properties["Client"] as string;
                }
                foreach(string[] szR in szClientRows)
                {
                    cbClients.Items.Add(szR[0]);
                    // Example: saved "17" with rows [["A","5"],["B","17"]] selects index 1; if
                    // nothing matches, the first item is chosen below.
                    if (szLastClient == szR[1])
                    {
                        cbClients.SelectedIndex = nCount;
                    }
                    nCount++;
                }
                if(cbClients.Items.Count > 0 && cbClients.SelectedIndex < 0)
                {
                    cbClients.SelectedIndex = 0;
                }
                btnInspections.IsEnabled = true;
                btnReports.IsEnabled = true;
            }
            return true;
        }

        void Back_Tapped(System.Object sender, System.EventArgs e)
        {
            Navigation.PopAsync();
        }
        void Inspections_Tapped(System.Object sender, System.EventArgs e)
        {
            // Ignores taps before rows arrive or while nothing is selected.
            if (szClientRows == null || cbClients.SelectedIndex < 0)
            {
                return;
            }
            // Passes the ID, then the name, then the offline flag.
            Navigation.PushAsync(new inspections(szClientRows[cbClients.SelectedIndex][1], szClientRows[cbClients.SelectedIndex][0], m_bOffline));
        }
        void Reports_Tapped(System.Object sender, System.EventArgs e)
        {
            if (szClientRows == null || cbClients.SelectedIndex < 0)
            {
                return;
            }
            // Reports gets no offline flag; its button is hidden when offline.
            Navigation.PushAsync(new reports(szClientRows[cbClients.SelectedIndex][1], szClientRows[cbClients.SelectedIndex][0]));
        }

        /// <summary>
        /// Renders the full-notes reply. Only rows whose column 0 equals the selected client's ID
        /// are used, and each non-blank later cell becomes one line. The five heading labels are
        /// bold at size 16, and other text is size 12. Example: ["17","Address","1 High St",""]
        /// gives a bold "Address" line and a plain address line, and the blank cell is skipped.
        /// </summary>
        public bool HandleFullNotes(String szIn)
        {
            if (szIn != null)
            {
                lblFullNotes.Text = "";
                string[][] szKeyRows = App.mp.getReturnedRows(szIn);
                FormattedString fsTemp = new FormattedString();
                foreach(string[] szSubRow in szKeyRows)
                {
                    // Compares against the client selected now, not necessarily the one the
                    // request was made for.
                    if (szSubRow[0] == szClientRows[cbClients.SelectedIndex][1])
                    {
                        for (int i = 1; i < szSubRow.Length; i++)
                        {
                            string szTemp = szSubRow[i];
                            if (szTemp.Trim() != "")
                            {
                                Span sTemp = new Span();
                                if(szTemp.Trim() == "Client ID" || szTemp.Trim() == "Contact 1" || szTemp.Trim() == "Contact 2" || szTemp.Trim() == "Address" || szTemp.Trim() == "Site Notes")
                                {
                                    sTemp.FontAttributes = FontAttributes.Bold;
                                    sTemp.FontSize = 16;
                                } else
                                {
                                    sTemp.FontAttributes = FontAttributes.None;
                                    sTemp.FontSize = 12;
                                }

                                // The trailing line break stacks cells one per line.
                                sTemp.Text = szTemp + "\r\n";
                                fsTemp.Spans.Add(sTemp);
                            }
                        }
                    }
                }
                lblFullNotes.FormattedText = fsTemp;
            }
            return true;
        }

        /// <summary>
        /// Renders like HandleFullNotes but into lblNotes. Afterwards, even on a null reply, it
        /// requests CMFullNotesEx for the selected client, so full notes load only after the
        /// general data.
        /// </summary>
        public bool HandleGeneral(String szIn)
        {
            if (szIn != null)
            {
                lblNotes.Text = "";
                string[][] szKeyRows = App.mp.getReturnedRows(szIn);
                FormattedString fsTemp = new FormattedString();
                foreach (string[] szSubRow in szKeyRows)
                {
                    if (szSubRow[0] == szClientRows[cbClients.SelectedIndex][1])
                    {
                        for (int i = 1; i < szSubRow.Length; i++)
                        {
                            string szTemp = szSubRow[i];
                            if (szTemp.Trim() != "")
                            {
                                Span sTemp = new Span();
                                if (szTemp.Trim() == "Client ID" || szTemp.Trim() == "Contact 1" || szTemp.Trim() == "Contact 2" || szTemp.Trim() == "Address" || szTemp.Trim() == "Site Notes")
                                {
                                    sTemp.FontAttributes = FontAttributes.Bold;
                                    sTemp.FontSize = 16;
                                }
                                else
                                {
                                    sTemp.FontAttributes = FontAttributes.None;
                                    sTemp.FontSize = 12;
                                }

                                sTemp.Text = szTemp + "\r\n";
                                fsTemp.Spans.Add(sTemp);
                            }
                        }
                    }
                }
                lblNotes.FormattedText = fsTemp;
            }
            if (szClientRows != null && szClientRows.Length > 0 && cbClients.SelectedIndex >= 0)
            {
                App.mp.CallServerFunctionRetry("CMFullNotesEx?nID=" + szClientRows[cbClients.SelectedIndex][1], false, HandleFullNotes, true, "TCMFullNotes", m_bOffline);
            }
            return true;
        }

        void cbClients_SelectedIndexChanged(System.Object sender, System.EventArgs e)
        {
            if(szClientRows != null && szClientRows.Length > 0 && cbClients.SelectedIndex >= 0)
            {
                App.mp.CallServerFunctionRetry("CMFullDataEx?nID=" + szClientRows[cbClients.SelectedIndex][1], false, HandleGeneral, true, "TCMFullData", m_bOffline);
                // Saving the ID lets HandleReturn reselect this client the next time it runs.
                Application.Current.Properties["Client"] = szClientRows[cbClients.SelectedIndex][1];
            }
        }
    }
}
