/*
 * Settings page for the server address. It shows the address kept in MainPage. Save stores a new
 * address in MainPage and in Application.Current.Properties only when the typed PIN matches the
 * kept PIN, and then leaves the page.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CleaningManager.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PIN : ContentPage
    {
        public PIN()
        {
            InitializeComponent();
            tbServer.Text = App.mp.m_szServer;
            btnSave.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);
        }

        void Save_Tapped(System.Object sender, System.EventArgs e)
        {
            if ((tbPIN.Text ?? "") != App.mp.m_szPIN)
            {
                DisplayAlert("Settings", "Incorrect PIN", "Close");
                return;
            }
            App.mp.m_szServer = tbServer.Text ?? "";
            // Kept under the Server key, which MainPage's constructor reads back on the next
            // start.
            Application.Current.Properties["Server"] = App.mp.m_szServer;
            Navigation.PopAsync();
        }

        void Back_Tapped(System.Object sender, System.EventArgs e)
        {
            Navigation.PopAsync();
        }
    }
}
