/*
 * Builds a three-entry menu, binds it to the list view, preselects the first entry, and passes
 * each later selection's key to the root page for navigation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using TorbeRen.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace TorbeRen.Views
{
    [DesignTimeVisible(false)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuPage : ContentPage
    {
        public List<HomeMenuItem> menuItems;
        public MenuPage()
        {
            InitializeComponent();

            menuItems = new List<HomeMenuItem>
            {
                new HomeMenuItem("Config", "\uF1DE", "Configure Datalogger"),
                new HomeMenuItem("Download", "\uF56D", "Download Trip"),
                new HomeMenuItem("About", "\uF05A", "About"),
            };

            ListViewMenu.ItemsSource = menuItems;
            // The first entry is preselected before the handler is attached, so this does not
            // trigger navigation.
            ListViewMenu.SelectedItem = menuItems[0];
            ListViewMenu.ItemSelected += async (sender, e) =>
            {
                // A cleared selection arrives as null and is ignored.
                if (e.SelectedItem == null)
                    return;

                await App.RootPage.NavigateFromMenu(((HomeMenuItem)e.SelectedItem).Key);
            };
        }
    }
}
