/*
 * Login page. The typed name is sent to the office server, or looked up among the users kept by
 * Synchronise when off-line. The first returned row whose name matches it, ignoring case, becomes
 * MainPage's last user and opens the main page. A failed call reaches HandleFail through
 * MainPage's lookup by name on this page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CleaningManager.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class login : ContentPage
    {
        bool m_bOffline;

        public login(bool bOffline)
        {
            m_bOffline = bOffline;
            InitializeComponent();
            if (bOffline)
                lblOffline.BackgroundColor = Color.Red;
            else
                lblOffline.BackgroundColor = Color.White;
            BrandPage();
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);
        }

        public void BrandPage()
        {
            lblCompany.Text = App.mp.m_szName;
            btnLogin.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        }

        /// <summary>
        /// Found by name on the target of HandleReturn and called when every try fails, before
        /// HandleReturn itself gets null.
        /// </summary>
        public bool HandleFail(FailData fd)
        {
            DisplayAlert("Communications Problem", "Server not found", "Close");
            return true;
        }

        void Login_Tapped(System.Object sender, System.EventArgs e)
        {
            // Off-line this hands back all the users kept by Synchronise.
            App.mp.CallServerFunctionRetry("W8NFCUsersByName?szName=" + App.Encrypt(tbName.Text), false, HandleReturn, true, "TW8NFCUsersByName", m_bOffline);
        }

        public bool HandleReturn(string szIn)
        {
            if (szIn != null)
            {
                foreach (string[] szR in App.mp.getReturnedRows(szIn))
                {
                    // The name is compared again here because a reply can hold more rows than the
                    // matching user. The stored name keeps the reply's spelling, not the typed
                    // one.
                    if (string.Equals(szR[0], tbName.Text, StringComparison.OrdinalIgnoreCase))
                    {
                        App.mp.m_szLastUser = szR[0];
                        // The main page gets the same off-line flag, so it keeps working from kept
                        // replies.
                        Navigation.PushAsync(new main(m_bOffline));
                        return true;
                    }
                }
                DisplayAlert("Login", "Unknown user", "Close");
            }
            return true;
        }

        void Back_Tapped(System.Object sender, System.EventArgs e)
        {
            Navigation.PopAsync();
        }
    }
}
