/*
 * Shows one usta's profile. The header labels come straight from the passed model. A GET to the
 * profile endpoint then refills two observable collections that feed the photo and review
 * CollectionViews. The constructor binds those collections once and starts the load without
 * awaiting it. Because the lists are bound to UI, every change to them is posted to the main
 * thread. Sending a review posts form fields, and on success it clears the inputs and reruns the
 * load so the new review appears.
 */
using System.Text.Json;
using Dalvozo.Models;
using System.Collections.ObjectModel;

namespace Dalvozo.Pages
{
    public partial class UstaProfilePage : ContentPage
    {
        private readonly UstaDashboardModel usta;
        /// <summary>
        /// Case-insensitive matching lets lowercase "success"/"message" keys in the post reply fill
        /// ApiResponse.Success and Message.
        /// </summary>
        private readonly JsonSerializerOptions _jsonOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true
        };

        /// <summary>
        /// Bound once in the constructor; loads clear and refill these instances instead of
        /// replacing them, so the bindings stay attached.
        /// </summary>
        private ObservableCollection<WorkModel> _resimler = new ObservableCollection<WorkModel>();
        private ObservableCollection<YorumModel> _yorumlar = new ObservableCollection<YorumModel>();

        public UstaProfilePage(UstaDashboardModel selectedUsta)
        {
            InitializeComponent();
            usta = selectedUsta;

            // Photos scroll as a horizontal strip with 8 units between items inside a fixed
            // 170-high row.
            ResimlerList.ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Horizontal) { ItemSpacing = 8 };
            ResimlerList.HeightRequest = 170;

            ResimlerList.ItemsSource = _resimler;
            YorumlarList.ItemsSource = _yorumlar;

            // Constructors cannot await, so the task is discarded; LoadProfileAsync reports its
            // own network and parse failures through alerts.
            _ = LoadProfileAsync();
        }

        // Designer desteği
        public UstaProfilePage()
        {
            InitializeComponent();
            // This constructor leaves usta null, so LoadProfileAsync never runs and sending a
            // review only shows the missing-usta alert.
            BindingContext ??= new object();
        }

        // -------------------------------
        // USTA Tıklama
        // -------------------------------
        private async void OnUstaSelected(object sender, SelectionChangedEventArgs e)
        {
            if (e.CurrentSelection.FirstOrDefault() is UstaDashboardModel usta)
            {
                // Clearing the selection lets the same item be tapped again; the resulting empty
                // SelectionChanged fails the type check and is ignored.
                if (sender is CollectionView cv) cv.SelectedItem = null;
                await Navigation.PushAsync(new UstaProfilePage(usta));
            }
        }


        // -------------------------------
        // Profil yükleme
        // -------------------------------
        private async Task LoadProfileAsync()
        {
            // Without a model there is no id to query, so nothing is loaded.
            if (usta == null) return;

            MainThread.BeginInvokeOnMainThread(() =>
            {
                UstaNameLabel.Text = $"{usta.Ad} {usta.Soyad}";
                // Categories ["A", "B"] display as "A, B"; a null or empty list leaves the label
                // blank.
                UstaKategoriLabel.Text = usta.Kategoriler != null && usta.Kategoriler.Count > 0
                    ? string.Join(", ", usta.Kategoriler)
                    : string.Empty;

                // F1 rounds to one decimal, e.g. 4.26 shows as 4.3, with the separator taken from
                // the current culture.
                UstaPuanLabel.Text = $"Ortalama Puan: {usta.OrtPuan:F1}";
            });

            try
            {
                using HttpClient client = new HttpClient();


                // GetStringAsync throws on a non-success status code, which lands in the catch
                // below instead of reaching the parse.
                var jsonResponse = await client.GetStringAsync($"{Sunucu.Adres("https://dalvozo.example")}/api/usta_profile.php?usta_id={usta.Id}");

                using JsonDocument doc = JsonDocument.Parse(jsonResponse);
                var root = doc.RootElement;

                // A missing or false "success" stops before either list is touched; a non-boolean
                // value makes GetBoolean throw into the catch.
                if (!root.TryGetProperty("success", out JsonElement successEl) || !successEl.GetBoolean())
                {
                    string msg = root.TryGetProperty("message", out JsonElement msgEl)
                                 ? msgEl.GetString() ?? "Profil yüklenemedi"
                                 : "Profil yüklenemedi";
                    await DisplayAlert("Hata", msg, "Tamam");
                    return;
                }

                // Resimler
                MainThread.BeginInvokeOnMainThread(() => _resimler.Clear());
                // Code after the await may run off the UI thread, which is why the clear above and
                // each add below go through MainThread.
                if (root.TryGetProperty("resimler", out JsonElement resimlerEl) &&
                    resimlerEl.ValueKind == JsonValueKind.Array)
                {
                    foreach (var r in resimlerEl.EnumerateArray())
                    {
                        string? url = null;
                        // The first key present wins even when its value is null; later spellings
                        // are then not tried and the entry is dropped.
                        if (r.TryGetProperty("Url", out var u1)) url = u1.GetString();
                        else if (r.TryGetProperty("url", out var u2)) url = u2.GetString();
                        else if (r.TryGetProperty("resim_yolu", out var u3)) url = u3.GetString();

                        // Null, empty or whitespace paths produce no thumbnail.
                        if (!string.IsNullOrWhiteSpace(url))
                        {
                            WorkModel model = new WorkModel { ResimYolu = url };
                            // model is declared inside the loop, so each queued lambda adds its
                            // own item rather than the last one.
                            MainThread.BeginInvokeOnMainThread(() => _resimler.Add(model));
                        }
                    }
                }

                // Yorumlar
                MainThread.BeginInvokeOnMainThread(() => _yorumlar.Clear());
                if (root.TryGetProperty("yorumlar", out JsonElement yorumlarEl) &&
                    yorumlarEl.ValueKind == JsonValueKind.Array)
                {
                    foreach (var y in yorumlarEl.EnumerateArray())
                    {
                        // Each field accepts either a PascalCase or a snake_case key; fields found
                        // under neither keep YorumModel's defaults.
                        YorumModel yorum = new YorumModel();
                        if (y.TryGetProperty("YorumcuAd", out var isim))
                            yorum.YorumcuAd = isim.GetString() ?? string.Empty;
                        else if (y.TryGetProperty("yorumcu_ad", out var isim2))
                            yorum.YorumcuAd = isim2.GetString() ?? string.Empty;

                        // A "PuanDegeri" that is present but not numeric falls through to "puan";
                        // if both fail, Puan stays at its default.
                        if (y.TryGetProperty("PuanDegeri", out var puan) && puan.TryGetDouble(out var p))
                            yorum.Puan = p;
                        else if (y.TryGetProperty("puan", out var puan2) && puan2.TryGetDouble(out var p2))
                            yorum.Puan = p2;

                        if (y.TryGetProperty("YorumMetni", out var metin))
                            yorum.Icerik = metin.GetString() ?? string.Empty;
                        else if (y.TryGetProperty("yorum", out var metin2))
                            yorum.Icerik = metin2.GetString() ?? string.Empty;

                        if (y.TryGetProperty("CreatedAt", out var date))
                            yorum.CreatedAt = date.GetString() ?? string.Empty;
                        else if (y.TryGetProperty("created_at", out var date2))
                            yorum.CreatedAt = date2.GetString() ?? string.Empty;

                        // The id is read only from lowercase "id" and must fit an Int32.
                        if (y.TryGetProperty("id", out var idEl) && idEl.TryGetInt32(out var yid))
                            yorum.Id = yid;

                        MainThread.BeginInvokeOnMainThread(() => _yorumlar.Add(yorum));

                    }
                }
            }
            catch (Exception ex)
            {
                // Catches transport errors, malformed JSON and wrong value kinds alike, showing
                // the exception text.
                await DisplayAlert("Hata", $"Sunucuya bağlanırken sorun oluştu: {ex.Message}", "Tamam");
            }
        }

        // -------------------------------
        // Yorum gönderme
        // -------------------------------
        private async void OnYorumGonderClicked(object sender, EventArgs e)
        {
            // Null only when the designer constructor built the page.
            if (usta == null)
            {
                await DisplayAlert("Hata", "Usta bilgisi bulunamadı.", "Tamam");
                return;
            }


            try
            {
                using HttpClient client = new HttpClient();
                // The rating is truncated, not rounded: a slider at 3.7 sends "3".
                var content = new FormUrlEncodedContent(new[]
                {
                      new KeyValuePair<string, string>("usta_id", usta.Id.ToString()),
                      new KeyValuePair<string, string>("yorumcu_ad", IsimEntry.Text ?? string.Empty),
                      new KeyValuePair<string, string>("yorum", YorumEntry.Text ?? string.Empty),
                      new KeyValuePair<string, string>("puan", ((int)PuanSlider.Value).ToString())
                  });

                var resp = await client.PostAsync($"{Sunucu.Adres("https://dalvozo.example")}/api/usta_yorum_post.php", content);
                var responseString = await resp.Content.ReadAsStringAsync();
                // The HTTP status is not checked; the body is parsed regardless, and a non-JSON
                // body throws into the catch.
                var response = JsonSerializer.Deserialize<ApiResponse>(responseString, _jsonOptions);

                if (response != null && response.Success)
                {
                    await DisplayAlert("Başarılı", response.Message ?? "Yorum gönderildi", "Tamam");
                    IsimEntry.Text = string.Empty;
                    YorumEntry.Text = string.Empty;
                    // Puts the rating back to 3 for the next review.
                    PuanSlider.Value = 3;
                    // Reloading refills both lists so the accepted review shows up.
                    await LoadProfileAsync();
                }
                else
                {
                    // A "null" body deserializes to null and gets the fallback message.
                    await DisplayAlert("Hata", response?.Message ?? "Yorum gönderilemedi", "Tamam");
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", $"Sunucuya bağlanırken sorun oluştu: {ex.Message}", "Tamam");
            }
        }

        // -------------------------------
        // Data Modelleri
        // -------------------------------
        public class AssignedRequest
        {
            public int Id { get; set; }
            public string Title { get; set; } = string.Empty;
            public string Musteri { get; set; } = string.Empty;
            public string Tarih { get; set; } = string.Empty;
            public string Durum { get; set; } = string.Empty;
        }

        public class UstaProfileResponse
        {
            public bool Success { get; set; }
            public string Message { get; set; } = string.Empty;

            public List<WorkModel> Resimler { get; set; } = new List<WorkModel>();
            public List<YorumModel> Yorumlar { get; set; } = new List<YorumModel>();
            public List<AssignedRequest> Talepler { get; set; } = new();
        }

        /// <summary>
        /// Only these two fields are read from the post reply; any other keys are ignored.
        /// </summary>
        public class ApiResponse
        {
            public bool Success { get; set; }
            public string? Message { get; set; }
        }
    }
}
