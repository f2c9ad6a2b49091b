using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;
using Dalvozo.Models;

namespace Dalvozo.Pages;

// API’den dönen cevap modeli
public record RegisterResponse(
    [property: JsonPropertyName("success")] bool Success,
    [property: JsonPropertyName("ustaId")] int UstaId,
    [property: JsonPropertyName("message")] string? Message = null
);

public partial class UstaRegisterPage : ContentPage
{
    private List<Kategori> _kategoriler = new();

    public UstaRegisterPage()
    {
        InitializeComponent();
        _ = LoadCategoriesAsync();
    }

    // Kategoriler TalepFormPage'deki gibi yüklenir; yüklenemezse liste boş kalır
    private async Task LoadCategoriesAsync()
    {
        try
        {
            using var client = new HttpClient();
            string json = await client.GetStringAsync($"{Sunucu.Adres("https://dalvozo.example")}/api/kategoriler.php");
            var list = JsonSerializer.Deserialize<List<Kategori>>(json, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            if (list == null || list.Count == 0)
                return;

            _kategoriler = list;
            KategoriPicker.ItemsSource = list.Select(k => k.Ad).ToList();
            KategoriPicker.SelectedIndex = 0;
        }
        catch (Exception)
        {
        }
    }

    private async void OnRegisterClicked(object sender, EventArgs e)
    {
        string ad = AdEntry.Text?.Trim() ?? "";
        string soyad = SoyadEntry.Text?.Trim() ?? "";
        string tc = TcEntry.Text?.Trim() ?? "";
        string telefon = TelefonEntry.Text?.Trim() ?? "";
        int index = KategoriPicker.SelectedIndex;

        if (ad == "" || soyad == "" || tc == "" || telefon == "" || index < 0 || index >= _kategoriler.Count)
        {
            await DisplayAlert("Hata", "Tüm alanları doldurun ve bir kategori seçin.", "Tamam");
            return;
        }

        try
        {
            using var client = new HttpClient();
            using var content = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "ad", ad },
                { "soyad", soyad },
                { "tc", tc },
                { "telefon", telefon },
                { "kategori_id", _kategoriler[index].Id.ToString() }
            });

            var response = await client.PostAsync($"{Sunucu.Adres("https://dalvozo.example")}/api/usta_register.php", content);
            string body = await response.Content.ReadAsStringAsync();
            var result = JsonSerializer.Deserialize<RegisterResponse>(body);

            if (result != null && result.Success && result.UstaId > 0)
            {
                await DisplayAlert("Başarılı", result.Message ?? "Başvurunuz alındı.", "Tamam");
                await Navigation.PushAsync(new UstaDashboardPage(result.UstaId));
            }
            else
            {
                await DisplayAlert("Hata", result?.Message ?? "Başvuru yapılamadı.", "Tamam");
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Sunucuya bağlanırken sorun oluştu: " + ex.Message, "Tamam");
        }
    }
}
