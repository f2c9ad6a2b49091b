/*
 * Signs a worker in by posting the trimmed TC and phone values as JSON to the login endpoint, then
 * reads the JSON reply into LoginResponse with case-insensitive property matching. Only a reply
 * with Success true and a positive UstaId opens the dashboard, which receives that id. Every other
 * outcome, including an empty body or a thrown exception, ends in an alert on this page. A
 * separate handler opens the registration page.
 */
using System;
using Microsoft.Maui.Controls;
using System.Net.Http;
using System.Text;
using System.Text.Json;

namespace Dalvozo.Pages
{
    public partial class UstaLoginPage : ContentPage
    {
        public UstaLoginPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Event handlers must be async void, so every exception is caught inside the method rather
        /// than left to escape.
        /// </summary>
        private async void OnLoginClicked(object sender, EventArgs e)
        {
            string tc = TcEntry.Text?.Trim();
            string telefon = TelefonEntry.Text?.Trim();

            // An empty entry gives null from the null-conditional Trim, and IsNullOrWhiteSpace
            // rejects both null and blank input.
            if (string.IsNullOrWhiteSpace(tc) || string.IsNullOrWhiteSpace(telefon))
            {
                await DisplayAlert("Hata", "TC ve Telefon gerekli.", "Tamam");
                return;
            }

            try
            {
                using var client = new HttpClient();

                var data = new
                {
                    tc = tc,
                    telefon = telefon
                };

                string json = JsonSerializer.Serialize(data);
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                var response = await client.PostAsync($"{Sunucu.Adres("https://backend.example")}/api/usta_login.php", content);
                // The HTTP status is not checked, so an error body still reaches the deserializer.
                // Malformed JSON throws and lands in the catch below.
                string result = await response.Content.ReadAsStringAsync();

                if (string.IsNullOrWhiteSpace(result))
                {
                    await DisplayAlert("Hata", "Sunucudan boş cevap geldi.", "Tamam");
                    return;
                }

                var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                var jsonResponse = JsonSerializer.Deserialize<LoginResponse>(result, options);

                // UstaId defaults to 0 when the reply omits it, so a bare Success without an id is
                // still treated as a failure.
                if (jsonResponse != null && jsonResponse.Success && jsonResponse.UstaId > 0)
                {
                    // SUCCESS
                    await DisplayAlert("Giriş", jsonResponse.Message ?? "Başarılı!", "Tamam");
                    await Navigation.PushAsync(new UstaDashboardPage(jsonResponse.UstaId));
                }
                else
                {
                    await DisplayAlert("Hata", jsonResponse?.Message ?? "Giriş başarısız", "Tamam");
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", "Sunucuya bağlanırken sorun oluştu: " + ex.Message, "Tamam");
            }
        }

        private async void OnRegisterNavigate(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new UstaRegisterPage());
        }
    }

    public class LoginResponse
    {
        public bool Success { get; set; }
        public string? Message { get; set; }
        public int UstaId { get; set; }
        /// <summary>
        /// These default to empty so they stay non-null when the reply leaves them out.
        /// </summary>
        public string Ad { get; set; } = string.Empty;
        public string Soyad { get; set; } = string.Empty;
    }
}
