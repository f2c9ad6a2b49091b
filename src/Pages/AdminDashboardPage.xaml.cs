/*
 * Admin screen that lists the records returned by the admin_basvurular endpoint. LoadData reads
 * the token stored under admin_token, sends it as a Bearer header, deserializes the reply into
 * BasvuruResponse and binds its Data list to BasvurularList. A failed request or a rejected reply
 * ends in an alert rather than an exception. A list button pushes BelgeGosterPage with the URL
 * carried by that button, and logout is handed to AdminLoginPage.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using Dalvozo.Models;

namespace Dalvozo.Pages
{
    public partial class AdminDashboardPage : ContentPage
    {
        public AdminDashboardPage()
        {
            InitializeComponent();
        }

        // Başvurular, AdminLoginPage'in sakladığı token ile yüklenir
        public async Task LoadData()
        {
            try
            {
                // A missing token becomes an empty string, so the request still goes out with an
                // empty Bearer value and the server's reply decides the outcome.
                string token = await SecureStorage.GetAsync("admin_token") ?? string.Empty;
                using var http = new HttpClient();
                http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                string json = await http.GetStringAsync($"{Sunucu.Adres("https://panel.example")}/api/admin_basvurular.php");
                // Case-insensitive matching lets lowercase JSON keys such as success fill the
                // Pascal-case properties.
                var result = JsonSerializer.Deserialize<BasvuruResponse>(json, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

                if (result == null || !result.Success)
                {
                    // A null result and a false Success both land here; the server's Message is
                    // shown when it is non-empty, otherwise a fixed text.
                    await DisplayAlert("Hata", string.IsNullOrEmpty(result?.Message) ? "Başvurular yüklenemedi" : result.Message, "Tamam");
                    return;
                }

                BasvurularList.ItemsSource = result.Data;
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", $"Sunucuya bağlanırken sorun oluştu: {ex.Message}", "Tamam");
            }
        }

        private async void OnBelgeClicked(object sender, EventArgs e)
        {
            // The URL travels in the button's CommandParameter; a non-Button sender or a
            // non-string parameter falls back to an empty string.
            string url = (sender as Button)?.CommandParameter as string ?? string.Empty;
            await Navigation.PushAsync(new BelgeGosterPage(url));
        }

        private async void OnLogoutClicked(object sender, EventArgs e)
        {
            await AdminLoginPage.Logout();
        }

        /// <summary>
        /// Shape of the endpoint's JSON reply; Message and Data default to empty so a reply that
        /// omits them still deserializes.
        /// </summary>
        public class BasvuruResponse
        {
            public bool Success { get; set; }
            public string Message { get; set; } = string.Empty;
            public List<WorkModel> Data { get; set; } = new();
        }
    }
}
