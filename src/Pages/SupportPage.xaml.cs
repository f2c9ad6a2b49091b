/*
 * Collects the support form's five fields, posts them form-encoded to a support endpoint, reads
 * the JSON reply and shows the outcome in an alert. Network, HTTP and parsing failures are all
 * caught in the click handler and reported as alerts.
 */
using System;
using System.Net.Http;
using System.Collections.Generic;
using System.Text.Json;
using Microsoft.Maui.Controls;

namespace Dalvozo.Pages
{
    public partial class SupportPage : ContentPage
    {
        public SupportPage()
        {
            InitializeComponent();
        }

        private async void OnGonderClicked(object sender, EventArgs e)
        {
            // Null text becomes an empty string, so all five keys are always sent, even for blank
            // fields.
            var data = new Dictionary<string, string>
            {
                { "ad", AdEntry.Text?.Trim() ?? "" },
                { "email", EmailEntry.Text?.Trim() ?? "" },
                { "telefon", TelefonEntry.Text?.Trim() ?? "" },
                { "konu", KonuEntry.Text?.Trim() ?? "" },
                { "mesaj", MesajEditor.Text?.Trim() ?? "" }
            };

            using var client = new HttpClient();
            using var content = new FormUrlEncodedContent(data);

            try
            {
                // The base address is whatever Sunucu.Adres returns for the given default, and the
                // endpoint path is appended to it.
                var response = await client.PostAsync($"{Sunucu.Adres("https://dalvozo.com")}/api/send_support.php", content);
                var result = await response.Content.ReadAsStringAsync();

                var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                // Case-insensitive matching lets lowercase JSON keys bind to the properties, and a
                // non-JSON body throws into the catch.
                var jsonResult = JsonSerializer.Deserialize<ApiResponse>(result, options);

                // Both a success status and a non-null result are required, and a literal JSON
                // null yields null here.
                if (response.IsSuccessStatusCode && jsonResult != null)
                {
                    if (jsonResult.Success)
                        await DisplayAlert("Başarılı", jsonResult.Message ?? "Mesajınız gönderildi.", "Tamam");
                    else
                        await DisplayAlert("Hata", jsonResult.Message ?? "Mesaj gönderilemedi.", "Kapat");
                }
                else
                {
                    await DisplayAlert("Hata", "Sunucudan geçersiz yanıt alındı ❌", "Kapat");
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", "Bağlantı hatası: " + ex.Message, "Kapat");
            }
        }

        public class ApiResponse
        {
            /// <summary>
            /// Stays false when the reply omits the key.
            /// </summary>
            public bool Success { get; set; }
            public string? Message { get; set; }
        }
    }
}
