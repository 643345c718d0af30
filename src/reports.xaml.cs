/*
 * Shows an inspection report for one client over a date range, and can queue that report as email.
 * The constructor sets a default date range and asks the server for the recipient list, which
 * HandleEmail stores in szEmailRows. Create and CreateEmail send the same report request with
 * HandleReturn as the callback; they differ only in the sendMail flag they set first. HandleReturn
 * turns each HTML table in the reply into a Grid in mainPanel. When sendMail is set, it also wraps
 * the raw reply in an HTML shell and passes one queue entry per address to SendEmail, which posts
 * each entry to the server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Xamarin.Forms;

namespace CleaningManager.Views
{
    public partial class reports : ContentPage
    {
        /// <summary>
        /// Set by the two tap handlers before the report request, then read and cleared in
        /// HandleReturn; it decides whether the reply is also emailed.
        /// </summary>
        private bool sendMail;
        /// <summary>
        /// Rows from the recipient query, of which only column 0 is used as the To address. It
        /// stays null until HandleEmail gets a non-null reply, so emailing before then queues
        /// nothing.
        /// </summary>
        private string[][] szEmailRows;
        private string m_szID = "";

        public reports(string szID, string szSite)
        {
            InitializeComponent();
            m_szID = szID;
            lblSite.Text = szSite;
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);
            BrandPage();
            // Gives a seven-day range that includes today: on the 10th, From is the 4th and To is
            // the 10th.
            DateFrom.Date = DateTime.Now.Date.AddDays(-6);
            DateTo.Date = DateTime.Now.Date;
            // Loads the recipients when the page opens, so they are ready when a CreateEmail reply
            // arrives.
            App.mp.CallServerFunctionRetry("GetSQLData?TID=60029&szSQL=" + App.Encrypt("select AlarmsEmailSettingTo from TEMPLATE_60029 order by AlarmsEmailSettingTo"), false, HandleEmail, true, "TGetSQL", false);
        }

        public void BrandPage()
        {
            lblCompany.Text = App.mp.m_szName;
            btnCreate.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnCreateEmail.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        }

        public bool HandleFail(FailData fd)
        {
            DisplayAlert("Communications Problem", "Server not found", "Close");
            return true;
        }

        public bool HandleEmail(string szIn)
        {
            if (szIn != null)
            {
                szEmailRows = App.mp.getReturnedRows(szIn);
            }
            return true;
        }

        public bool HandleReturn(string szIn)
        {
            if (szIn != null)
            {
                string szXml = szIn;
                // Any text after the closing body tag is dropped before parsing. If the tag is
                // missing, nothing is rendered, but the mail branch below still runs.
                int nBodyEnd = szXml.IndexOf("</body>");
                if (nBodyEnd != -1)
                {
                    // Adding 7, the length of "</body>", keeps the closing tag itself so the cut
                    // text stays well formed.
                    szXml = szXml.Substring(0, nBodyEnd + 7);
                    XDocument doc = XDocument.Parse(szXml);
                    // Takes the first element of the document as the root. Descendants then walks
                    // every nested level, so tables inside other elements are also found.
                    XElement root = doc.Descendants().ElementAt(0);
                    // Clears the old report before building the new one, so repeated taps replace
                    // the report instead of stacking copies.
                    mainPanel.Children.Clear();
                    foreach (XElement element in root.Descendants())
                    {
                        if (element.Name == "table")
                        {
                            Grid grid = new Grid();
                            int nRow = 0;
                            grid.BackgroundColor = Color.White;
                            grid.Margin = new Thickness(0);
                            grid.ColumnSpacing = 0;
                            foreach (XElement row in element.Descendants())
                            {
                                if (row.Name == "tr")
                                {
                                    RowDefinition rowDefinition = new RowDefinition();
                                    rowDefinition.Height = new GridLength(1, GridUnitType.Auto);
                                    grid.RowDefinitions.Add(rowDefinition);
                                    int nColumn = 0;
                                    // The cell loop also uses Descendants, so td elements nested
                                    // deeper inside a row are still picked up.
                                    foreach (XElement cell in row.Descendants())
                                    {
                                        if (cell.Name == "td")
                                        {
                                            // Columns are added only while the first row is
                                            // filled, so the first row's cell count fixes the grid
                                            // width. A three-cell header gives three star columns
                                            // of equal width.
                                            if (nRow == 0)
                                            {
                                                ColumnDefinition columnDefinition = new ColumnDefinition();
                                                columnDefinition.Width = new GridLength(1, GridUnitType.Star);
                                                grid.ColumnDefinitions.Add(columnDefinition);
                                            }
                                            Label label = new Label();
                                            label.VerticalTextAlignment = TextAlignment.Center;
                                            label.HorizontalTextAlignment = TextAlignment.Start;
                                            // Value joins all nested text, so markup inside a cell
                                            // is flattened into one string.
                                            label.Text = cell.Value;
                                            grid.Children.Add(label, nColumn, nRow);
                                            nColumn++;
                                        }
                                    }
                                    nRow++;
                                }
                            }
                            mainPanel.Children.Add(grid);
                        }
                    }
                }
                // The mail branch uses szIn, the full reply, not the text that was trimmed for
                // parsing.
                if (sendMail)
                {
                    string szHtml = GetHtmlShell();
                    int nHtmlEnd = szHtml.IndexOf("</html>");
                    if (nHtmlEnd != -1)
                    {
                        // Inserts the report just before "</html>", so it follows the head element
                        // of the shell.
                        szHtml = szHtml.Substring(0, nHtmlEnd) + szIn + szHtml.Substring(nHtmlEnd);
                    }
                    List<EmailQueue> emails = new List<EmailQueue>();
                    if (szEmailRows != null)
                    {
                        foreach (string[] emailRow in szEmailRows)
                        {
                            EmailQueue email = new EmailQueue();
                            email.To = emailRow[0];
                            email.Status = "New";
                            email.Subject = "Inspection";
                            email.Body = szHtml;
                            email.Date = DateTime.Now;
                            // Rows with a null or empty address are skipped, so the list can end
                            // up empty even when rows exist.
                            if (email.To != null && email.To != "")
                            {
                                emails.Add(email);
                            }
                        }
                    }
                    SendEmail(emails);
                }
            }
            // Also cleared when the reply is null, so a failed email request doesn't turn a later
            // plain Create into an email.
            sendMail = false;
            return true;
        }

        private string GetHtmlShell()
        {
            return "<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\"><html xmlns=\"http://www.w3.org/1999/xhtml\" ><head>    <title>Timesheet Report</title></head></html>";
        }

        private void Back_Tapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        private void Create_Tapped(object sender, EventArgs e)
        {
            sendMail = false;
            App.mp.CallServerFunctionRetry("GetInspectionReport?dateFrom=" + App.Encrypt(DateFrom.Date.ToString("yyyy-MM-dd HH:mm:ss")) + "&dateTo=" + App.Encrypt(DateTo.Date.ToString("yyyy-MM-dd HH:mm:ss")) + "&clientID=" + App.Encrypt(m_szID) + "&reportType=" + App.Encrypt("Inspection Report (All in range)"), false, HandleReturn, true, "TGetInspectionReport", false);
        }

        private void CreateEmail_Tapped(object sender, EventArgs e)
        {
            sendMail = true;
            App.mp.CallServerFunctionRetry("GetInspectionReport?dateFrom=" + App.Encrypt(DateFrom.Date.ToString("yyyy-MM-dd HH:mm:ss")) + "&dateTo=" + App.Encrypt(DateTo.Date.ToString("yyyy-MM-dd HH:mm:ss")) + "&clientID=" + App.Encrypt(m_szID) + "&reportType=" + App.Encrypt("Inspection Report (All in range)"), false, HandleReturn, true, "TGetInspectionReport", false);
        }

        public bool HandleSaveEmail(string szIn)
        {
            return true;
        }

        public string SendEmail(List<EmailQueue> eql)
        {
            foreach (EmailQueue email in eql)
            {
                string szData = "";
                // Each entry is built as field:::value pairs separated by ;;; and the whole string
                // is encrypted. One server call is made per email.
                szData = szData + "EmailQueueDate:::" + email.Date.ToString("yyyy-MM-dd HH:mm:ss") + ";;;";
                szData = szData + "EmailQueueTo:::" + email.To + ";;;";
                szData = szData + "EmailQueueSubject:::" + email.Subject + ";;;";
                szData = szData + "EmailQueueBody:::" + email.Body + ";;;";
                szData = szData + "EmailQueueStatus:::" + email.Status + ";;;";
                App.mp.CallServerFunctionRetry("AddSQLData?TID=60119&szSQL=" + App.Encrypt(szData), false, HandleSaveEmail, false, null, false);
            }
            // The message depends only on how many entries were queued, not on the server's
            // replies; HandleSaveEmail ignores its input.
            if (eql.Count > 0)
                DisplayAlert("email", "email queued to send", "Close");
            else
                DisplayAlert("email", "no email addresses to send to", "Close");
            return "";
        }
    }
}
