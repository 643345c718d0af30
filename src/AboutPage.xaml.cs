/*
 * Shows a branded landing page. The constructor stores the page in the static ap, then applies the
 * shared App.mp name, colour and image. It hides navigation and shows App.mp.m_szID. Taps open a
 * web link or push the PIN or import pages.
 */
using System;
using System.IO;
using Xamarin.Forms;

namespace CleaningManager.Views
{
    public partial class AboutPage : ContentPage
    {
        public static AboutPage ap;
        public AboutPage()
        {
            InitializeComponent();
            ap = this;
            BrandPage();
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);
            lblVer.Text = App.mp.m_szID;
        }

        public ImageSource LoadImage()
        {
            // You can load the image as a memory stream and pass the stream to the image.
            byte[] imageBytes = Convert.FromBase64String(App.mp.m_szImage);

            // The factory lambda builds a new MemoryStream over the same decoded bytes each time
            // it is invoked, so the stream is not shared between loads.
            return ImageSource.FromStream(() => new MemoryStream(imageBytes));
        }

        public void BrandPage()
        {
            lblCompany.Text = App.mp.m_szName;
            btnSetting.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnImport.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            // With no base64 image stored, a bundled image file is used instead.
            if(App.mp.m_szImage != "")
            {
                img.Source = LoadImage();
            } else
            {
                img.Source = ImageSource.FromFile("SytaVan_transp160x80.png");
            }
        }

        void Web_Tapped(System.Object sender, System.EventArgs e)
        {
            Device.OpenUri(new Uri("http://www.vendor.example"));
        }

        void Settings_Tapped(System.Object sender, System.EventArgs e)
        {
            Navigation.PushAsync(new PIN());
        }

        void Import_Tapped(System.Object sender, System.EventArgs e)
        {
            Navigation.PushAsync(new import());
        }
    }
}
