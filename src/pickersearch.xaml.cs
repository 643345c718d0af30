/*
 * Lets the user choose an item from a caller's Picker on a full page, by typing search text or
 * stepping up and down. The constructor copies the caller's items and selection into cbPick.
 * Select writes cbPick's index back to the caller's Picker and closes the page; Back closes it
 * without changing anything.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CleaningManager.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class pickersearch : ContentPage
    {
        Picker m_cbIn;

        public pickersearch(Picker cbIn)
        {
            InitializeComponent();

            m_cbIn = cbIn;

            BrandPage();
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);

            // Items are copied once, so later changes to the caller's list are not shown here.
            foreach (string sz in m_cbIn.Items)
            {
                cbPick.Items.Add(sz);
            }

            cbPick.SelectedIndex = m_cbIn.SelectedIndex;
        }

        public void BrandPage()
        {
            btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnSelect.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnUp.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnDown.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        }


        void Back_Tapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        void Select_Tapped(object sender, EventArgs e)
        {
            m_cbIn.SelectedIndex = cbPick.SelectedIndex;
            Navigation.PopAsync();
        }

        void Up_Tapped(object sender, EventArgs e)
        {
            if (cbPick.SelectedIndex > 0)
            {
                cbPick.SelectedIndex = cbPick.SelectedIndex - 1;
            }
        }

        void Down_Tapped(object sender, EventArgs e)
        {
            // With no selection (-1), Down moves to the first item, while Up leaves it unset.
            if (cbPick.SelectedIndex < cbPick.Items.Count - 1)
            {
                cbPick.SelectedIndex = cbPick.SelectedIndex + 1;
            }
        }

        /// <summary>
        /// Selects the first item containing the typed text, ignoring case. For example, "ab" in
        /// ["Xab","Ab"] gives 0. With no match, the selection stays as it was.
        /// </summary>
        void tbID_TextChanged(object sender, TextChangedEventArgs e)
        {
            int iPos = 0;
            foreach (string sz in cbPick.Items)
            {
                if (sz.ToLower().IndexOf(tbID.Text.ToLower()) != -1)
                {
                    cbPick.SelectedIndex = iPos;
                    return;
                }
                iPos++;
            }
        }
    }
}
