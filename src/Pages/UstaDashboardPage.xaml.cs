/*
 * Dashboard for the usta whose id the constructor receives. The constructor starts loading without
 * awaiting it. The load fetches usta_dashboard.php for that id, reads the reply with
 * UstaProfilePage.UstaProfileResponse, and binds its Talepler, Resimler and Yorumlar to three
 * lists. A failed request or a rejected reply becomes an alert.
 */
using System.Net.Http;
using System.Text.Json;

namespace Dalvozo.Pages
{
    public partial class UstaDashboardPage : ContentPage
    {
        private readonly int _ustaId;

        public UstaDashboardPage(int ustaId)
        {
            InitializeComponent();
            _ustaId = ustaId;
            // The discard lets construction finish at once; errors from the request are caught
            // inside LoadDashboardAsync.
            _ = LoadDashboardAsync();
        }

        // Ustanın talepleri, resimleri ve yorumları tek cevapta gelir
        private async Task LoadDashboardAsync()
        {
            try
            {
                using HttpClient client = new HttpClient();
                // The id is put in the query string, and Sunucu.Adres uses the DALVOZO_API value
                // instead of the fixed address when that variable is set.
                string json = await client.GetStringAsync($"{Sunucu.Adres("https://dalvozo.example")}/api/usta_dashboard.php?usta_id={_ustaId}");
                var data = JsonSerializer.Deserialize<UstaProfilePage.UstaProfileResponse>(json, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

                if (data == null || !data.Success)
                {
                    await DisplayAlert("Hata", string.IsNullOrEmpty(data?.Message) ? "Panel yüklenemedi" : data.Message, "Tamam");
                    return;
                }

                TaleplerList.ItemsSource = data.Talepler;
                ResimlerList.ItemsSource = data.Resimler;
                YorumlarList.ItemsSource = data.Yorumlar;
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", $"Sunucuya bağlanırken sorun oluştu: {ex.Message}", "Tamam");
            }
        }
    }
}
