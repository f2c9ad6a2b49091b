/*
 * Loads the page's XAML, and on a tap navigates through Shell to the AdminLoginPage route, showing
 * any navigation error in an alert.
 */
using System;
using Microsoft.Maui.Controls;

namespace Dalvozo.Pages
{
    public partial class KvkkPage : ContentPage
    {
        public KvkkPage()
        {
            InitializeComponent();
        }

        private async void OnKvkkSecretTapped(object? sender, EventArgs e)
        {
            try
            {
                // The leading double slash makes this an absolute Shell route rather than a push
                // onto the current navigation stack.
                await Shell.Current.GoToAsync("//AdminLoginPage");
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", "Admin giriş ekranına geçiş yapılamadı: " + ex.Message, "Tamam");
            }
        }
    }
}
