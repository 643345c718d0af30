using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CleaningManager.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class home : ContentPage
    {
        public bool         m_bLogOut;
        public static home  ip;
        int                 nSyncCount;
        int                 nUpCount;

        public DateTime    m_dtLastAction = DateTime.Now;

        public home()
        {
            InitializeComponent();
            ip = this;
            App.ip = this;
            BrandPage();

            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);

            m_bLogOut = false;
#if __ANDROID__
            Task.Factory.StartNew(Waiter.run);
#endif
        }

        public void BrandPage()
        {

            lblCompany.Text = App.mp.m_szName;
            btnLogin.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnLoginOffline.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnSynchronise.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnSendOfflineData.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        }
        void Login_Tapped(System.Object sender, System.EventArgs e)
        {
            Navigation.PushAsync(new login(false));
        }

        void LoginOffline_Tapped(System.Object sender, System.EventArgs e)
        {
            Navigation.PushAsync(new login(true));
        }


        void Synchronise_Tapped(System.Object sender, System.EventArgs e)
        {
            nSyncCount = 7;

            // get version first
            App.mp.CallServerFunctionRetry("GetVersion", false, HandleReturn, true, "TGetVersion");
            App.mp.CallServerFunctionRetry("W8NFCUsersByName?szName=" + App.Encrypt("AllUsers"), false, HandleReturn, true, "TW8NFCUsersByName");
            App.mp.CallServerFunctionRetry("CMSiteData", false, HandleReturn, true, "TCMSiteData");
            App.mp.CallServerFunctionRetry("CMFullNotesEx?nID=0", false, HandleReturn, true, "TCMFullNotes");
            App.mp.CallServerFunctionRetry("CMFullDataEx?nID=0", false, HandleReturn, true, "TCMFullData");
            App.mp.CallServerFunctionRetry("CMInspections?nID=0", false, HandleReturn, true, "TCMInspections");
            App.mp.CallServerFunctionRetry("CMInspectionItemsFilled?nID=0&nEvalID=0", false, HandleReturn, true, "TCMInspectionItemsFilled");
            btnSynchronise.IsEnabled = false;
        }





        public bool HandleSave(string szIn)
        {
            if (szIn != null && szIn.Length >= 2 && szIn.Substring(0, 2) == "OK")
            {
                nUpCount--;
                if (nUpCount == 0)
                    DisplayAlert("Inspection", "Inspections successfully downloaded", "OK");
            }
            // don't act in this call back
            return true;
        }

        public bool HandleReturn(string szIn)
        {
            nSyncCount--;
            if (nSyncCount == 0)
            {
                DisplayAlert("Synchronisation", "Synchronisation Complete", "OK");
                btnSynchronise.IsEnabled = true;
                btnSendOfflineData.IsEnabled = true;
            }
            return true;
        }

        void SendOfflineData_Tapped(System.Object sender, System.EventArgs e)
        {
            if (Application.Current.Properties.ContainsKey("SaveInspection"))
            {
                if ((string)Application.Current.Properties["SaveInspection"] == "")
                {
                    DisplayAlert("Upload", "There is no data to upload", "Close");
                    return;
                }
                nUpCount = 0; // count of how many inspections uploaded
                String szSave = Application.Current.Properties["SaveInspection"] as string;
                int i = 0;
                int nPos = 0;
                List<string> szUrls = new List<string>();

                // build a list of the datasets (seperated in the stream by %%%) then do a background upload for each piece of data
                while ((i = szSave.IndexOf("%%%", nPos)) != -1)
                {
                    szUrls.Add(szSave.Substring(nPos, i - nPos));
                    nPos = i + 3;
                }
                Application.Current.Properties["SaveInspection"] = "";

                foreach (String szUrl in szUrls)
                {
                    nUpCount++;
                    App.mp.CallServerFunctionRetryOffline(szUrl, false, HandleSave, true, null);

                }


            }

        }

        public void ActivityOccurred ()
        {
            if (m_bLogOut)
            {
                Navigation.PopToRootAsync();
                m_bLogOut = false;
            }
            m_dtLastAction = DateTime.Now;
        }
    }
}
