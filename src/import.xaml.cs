/*
 * Company-branding import page. A tap asks the office server, through MainPage, for the company
 * name, colour, image and PIN. The reply's first row replaces those four settings in MainPage and
 * in Application.Current.Properties. The About page, the home page and this page are then
 * repainted with the new name and colour.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CleaningManager.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class import : ContentPage
    {
        public import()
        {
            InitializeComponent();
            BrandPage();
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);
        }

        public void BrandPage()
        {
            lblCompany.Text = App.mp.m_szName;
            btnImport.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        }

        void Import_Tapped(System.Object sender, System.EventArgs e)
        {
            // The query is sent as App.Encrypt's hex. With bRetry true the call gets up to three
            // tries. The final false means on-line, so the request always goes to the server
            // rather than to a kept reply.
            App.mp.CallServerFunctionRetry("GetSQLData?TID=60001&szSQL=" + App.Encrypt("select CompanyName, CompanyColour, CompanyImage, CompanyPIN from TEMPLATE_60001"), false, HandleReturn, true, null, false);
        }

        public bool HandleReturn(string szIn)
        {
            if (szIn != null)
            {
                string[][] szRows = App.mp.getReturnedRows(szIn);
                // An empty reply string parses to no rows, which lands here.
                if (szRows.Length == 0)
                {
                    DisplayAlert("Import", "There are no company settings to import", "Close");
                    return true;
                }
                // Only the first row is used, and its fields are taken by position in the order
                // the query selects them.
                App.mp.m_szName = szRows[0][0];
                App.mp.m_szColour = szRows[0][1];
                App.mp.m_szImage = szRows[0][2];
                App.mp.m_szPIN = szRows[0][3];
                Application.Current.Properties["Name"] = App.mp.m_szName;
                Application.Current.Properties["Colour"] = App.mp.m_szColour;
                Application.Current.Properties["Image"] = App.mp.m_szImage;
                Application.Current.Properties["PIN"] = App.mp.m_szPIN;
                AboutPage.ap.BrandPage();
                home.ip.BrandPage();
                BrandPage();
                DisplayAlert("Import", "Company settings imported", "OK");
            }
            return true;
        }

        void Back_Tapped(System.Object sender, System.EventArgs e)
        {
            Navigation.PopAsync();
        }
    }
}
