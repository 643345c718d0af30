/*
 * Start page that hides the navigation bar, colours the offline label red or white from the
 * constructor's flag, and applies branding from App.mp. The Sites button opens the clients page
 * with the same offline flag, and Log Out returns to the root of the navigation stack.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CleaningManager.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class main : ContentPage
    {
        bool m_bOffline;

        public main(bool bOffline)
        {
            m_bOffline = bOffline;

            // Must run before the label and button fields are used, because it creates them from
            // the XAML.
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);

            // Change colour of offline bar based on connection status
            if (bOffline)
            {
                lblOffline.BackgroundColor = Color.Red;
            }
            else
            {
                lblOffline.BackgroundColor = Color.White;
            }

            BrandPage();
        }

        public void BrandPage()
        {

            lblCompany.Text = App.mp.m_szName;
            btnSites.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnLogOut.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        }
        private void Sites_Tapped(object sender, EventArgs e)
        {
            // The stored offline flag carries the connection state to the clients page.
            Navigation.PushAsync(new clients(m_bOffline));
        }

        private void LogOut_Tapped(object sender, EventArgs e)
        {
            // This call is not awaited.
            Navigation.PopToRootAsync();
        }
    }
}
