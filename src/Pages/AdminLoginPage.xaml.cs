/*
 * Logs an administrator in against a server and out again, keeping the session token in
 * SecureStorage under "admin_token", which both paths share. Login posts the trimmed credentials
 * as form fields, parses the JSON reply into LoginResponse, and on success stores the token,
 * reveals the dashboard shell item, navigates there and loads its data. Logout sends the stored
 * token as a Bearer header and always clears it and returns to this page, even when the server
 * call fails. Every failure is reported to the user through an alert.
 */
using Microsoft.Maui.Storage;
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;

namespace Dalvozo.Pages
{
    public partial class AdminLoginPage : ContentPage
    {
        public AdminLoginPage()
        {
            InitializeComponent();
        }

        async void OnLoginClicked(object sender, EventArgs e)
        {
            // Trimming makes whitespace-only input count as empty, and a password with surrounding
            // spaces is sent without them.
            string username = UsernameEntry.Text?.Trim() ?? string.Empty;
            string password = PasswordEntry.Text?.Trim() ?? string.Empty;

            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
            {
                await DisplayAlert("Hata", "Email ve şifre giriniz.", "Tamam");
                return;
            }

            try
            {
                // If the 30-second timeout is exceeded, the call throws and the outer catch shows
                // the "Yanıt alınamadı" alert.
                using var http = new HttpClient();
                http.Timeout = TimeSpan.FromSeconds(30);

                var content = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("username", username),
                    new KeyValuePair<string, string>("password", password)
                });

                // The status code is never checked, so an error response still goes to JSON
                // parsing and only its body decides the outcome.
                var resp = await http.PostAsync($"{Sunucu.Adres("https://panel.example")}/api/admin_login.php", content);
                var responseStr = await resp.Content.ReadAsStringAsync();

                LoginResponse? login = null;
                try
                {
                    // Property matching is case-sensitive by default, so the reply must use
                    // exactly the lower-case keys of LoginResponse. An empty or non-JSON body
                    // throws here, and a literal null yields null, which goes to the failure
                    // branch.
                    login = JsonSerializer.Deserialize<LoginResponse>(responseStr);
                }
                catch (Exception jsonEx)
                {
                    await DisplayAlert("Sunucu Hatası", $"Geçersiz yanıt alındı: {jsonEx.Message}", "Tamam");
                    return;
                }

                if (login != null && login.success)
                {
                    // An explicit null token becomes empty, and Logout treats an empty stored
                    // token as no session, so it skips the server call.
                    string token = login.token ?? string.Empty;  
                    await SecureStorage.SetAsync("admin_token", token);
                    
                    // AdminDashboardTab'i görünür yap
                    var appShell = Application.Current?.Windows.FirstOrDefault()?.Page as AppShell;
                    // If the window's page is not AppShell or the item is not found, the tab stays
                    // as it was but navigation still goes ahead.
                    var adminDashboardTab = appShell?.FindByName<ShellItem>("AdminDashboardTab");
                    if (adminDashboardTab != null)
                    {
                        adminDashboardTab.IsVisible = true;
                    }
                    
                    await Shell.Current.GoToAsync("//AdminDashboardPage");

                    // AdminDashboardPage'in verilerini otomatik olarak yükle
                    if (Shell.Current.CurrentPage is AdminDashboardPage dashboardPage)
                    {
                        // This runs only after navigation finishes and only if the current page is
                        // an AdminDashboardPage.
                        await dashboardPage.LoadData();
                    }
                }
                else
                {
                    // Message defaults to "Bilinmeyen hata", so this fallback appears only for a
                    // null reply or an explicit null message.
                    string errorMsg = login?.message ?? "Giriş başarısız.";
                    await DisplayAlert("Hata", errorMsg, "Tamam");
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Sunucu Hatası", $"Yanıt alınamadı: {ex.Message}", "Tamam");
            }
        }

        private async void AnaSayfaClicked(object sender, EventArgs e)
        {
            try
            {
                await Shell.Current.GoToAsync("//MainPage");
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", $"Ana sayfaya geçiş yapılamadı: {ex.Message}", "Tamam");
            }
        }

        /// <summary>
        /// An exception from the logout request still runs the finally block first, so the session
        /// is cleared and the page changes before the alert below.
        /// </summary>
        public static async Task Logout()
        {
            try
            {
                string token = await SecureStorage.GetAsync("admin_token") ?? string.Empty;
                try
                {
                    if (!string.IsNullOrEmpty(token))
                    {
                        using var http = new HttpClient();
                        http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                        await http.PostAsync($"{Sunucu.Adres("https://panel.example")}/api/admin_logout.php", null);
                    }
                }
                finally
                {
                    // Sunucuya ulaşılamasa da oturum cihazda kapanır.
                    // An empty string marks no session, and the IsNullOrEmpty check above relies on
                    // that, so a second Logout skips the server call.
                    await SecureStorage.SetAsync("admin_token", string.Empty);
                    await Shell.Current.GoToAsync("//AdminLoginPage");
                }
            }
            catch (Exception ex)
            {
                // Being static, this method has no page of its own, so the alert uses the first
                // window's page and is skipped when none exists.
                var page = Application.Current?.Windows.FirstOrDefault()?.Page;
                if (page != null)
                    await page.DisplayAlert("Hata", $"Çıkış yapılamadı: {ex.Message}", "Tamam");
            }
        }

        /// <summary>
        /// adsoyad and admin_id are deserialized but never read on this page.
        /// </summary>
        public class LoginResponse
        {
            public bool success { get; set; }
            public string message { get; set; } = "Bilinmeyen hata";
            public string adsoyad { get; set; } = string.Empty;
            public string token { get; set; } = string.Empty;
            public int admin_id { get; set; }
        }
    }
}
