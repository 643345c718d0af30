using System;
using System.Collections.Generic;
using System.Net.Http;
using CleaningManager.Views;
using Xamarin.Forms;

namespace CleaningManager.BaseClasses
{
    /// <summary>
    /// The tabs, the settings kept on the phone and the calls to the office server.
    /// </summary>
    public class MainPage : TabbedPage
    {
        public string m_szID = "Version 1.0";
        public string m_szName = "Northwind Services";
        public string m_szColour = "#930909";
        public string m_szImage = "";
        public string m_szLastUser = "";
        public string m_szServer = "";
        public string m_szPIN = "";

        static readonly HttpClient m_Client = new HttpClient();

        public MainPage()
        {
            App.mp = this;
            // Loaded before the tabs are built, since home and AboutPage read them in their constructors.
            m_szName = Kept("Name", m_szName);
            m_szColour = Kept("Colour", m_szColour);
            m_szImage = Kept("Image", m_szImage);
            m_szServer = Kept("Server", m_szServer);
            m_szPIN = Kept("PIN", m_szPIN);

            Children.Add(new NavigationPage(new home()) { Title = "Home" });
            Children.Add(new NavigationPage(new AboutPage()) { Title = "About" });
        }

        string Kept(string szKey, string szDefault)
        {
            return Application.Current.Properties.ContainsKey(szKey) ? Application.Current.Properties[szKey] as string : szDefault;
        }

        /// <summary>
        /// Off-line, no request is made: fnReturn gets the reply kept under szTable, or null.
        /// </summary>
        public void CallServerFunctionRetry(string szFunction, bool bPost, Func<string, bool> fnReturn, bool bRetry, string szTable, bool bOffline)
        {
            if (bOffline)
            {
                fnReturn(szTable == null ? null : Kept(szTable, null));
                return;
            }
            CallServer(szFunction, fnReturn, bRetry, null, false);
        }

        /// <summary>
        /// Synchronise's form: the reply is also kept under szTable for off-line use.
        /// </summary>
        public void CallServerFunctionRetry(string szFunction, bool bPost, Func<string, bool> fnReturn, bool bRetry, string szTable)
        {
            CallServer(szFunction, fnReturn, bRetry, szTable, false);
        }

        /// <summary>
        /// Sends one save queued off-line; when it fails it goes back onto the SaveInspection queue.
        /// </summary>
        public void CallServerFunctionRetryOffline(string szUrl, bool bPost, Func<string, bool> fnReturn, bool bRetry, string szTable)
        {
            CallServer(szUrl, fnReturn, bRetry, null, true);
        }

        // async void and no ConfigureAwait(false), so fnReturn runs on the context it was called on.
        async void CallServer(string szFunction, Func<string, bool> fnReturn, bool bRetry, string szTable, bool bRequeue)
        {
            string szReply = null;
            for (int nTry = 0; szReply == null && nTry < (bRetry ? 3 : 1); nTry++)
            {
                try
                {
                    HttpResponseMessage resp = await m_Client.GetAsync(m_szServer + "/" + szFunction);
                    if (resp.IsSuccessStatusCode)
                        szReply = await resp.Content.ReadAsStringAsync();
                }
                catch (Exception)
                {
                }
            }
            if (szReply == null)
            {
                if (bRequeue)
                {
                    Application.Current.Properties["SaveInspection"] = Kept("SaveInspection", "") + szFunction + "%%%";
                }
                fnReturn.Target?.GetType().GetMethod("HandleFail")?.Invoke(fnReturn.Target, new object[] { new FailData() });
            }
            else if (szTable != null)
            {
                Application.Current.Properties[szTable] = szReply;
            }
            fnReturn(szReply);
        }

        /// <summary>
        /// A rows reply is each row's fields joined by ":::", each row ended by ";;;".
        /// </summary>
        public string[][] getReturnedRows(string szIn)
        {
            List<string[]> rows = new List<string[]>();
            int i;
            int nPos = 0;
            while ((i = szIn.IndexOf(";;;", nPos)) != -1)
            {
                rows.Add(szIn.Substring(nPos, i - nPos).Split(new string[] { ":::" }, StringSplitOptions.None));
                nPos = i + 3;
            }
            return rows.ToArray();
        }
    }
}
