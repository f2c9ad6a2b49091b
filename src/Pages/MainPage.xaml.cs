/*
 * Loads categories, services, comments and statistics from a server into observable collections
 * and labels that the page binds to, and reports device logins and logouts. The constructor makes
 * the page its own binding context and then starts each loader. Each list loader creates its own
 * HttpClient, checks that the body looks like JSON, parses it as a bare array or else as the
 * "data" array of an object wrapper, and shows an alert on failure. Choosing a category loads that
 * category's craftsmen into Ustalar, and tapping an item pushes a detail page. A flag shared by
 * OnDisappearing and OnAppearing makes sure a login is sent again after each logout.
 */
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using Microsoft.Maui.ApplicationModel;
using Dalvozo.Models;

namespace Dalvozo.Pages
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Filled by OnKategoriChanged. It is cleared and refilled only after a craftsmen response
        /// parses successfully.
        /// </summary>
        public ObservableCollection<UstaDashboardModel> Ustalar { get; } = new();
        public ObservableCollection<ServiceItem> Services { get; } = new();
        public ObservableCollection<YorumModel> Comments { get; } = new();
        /// <summary>
        /// Holds only the category names, in the same order as _categories, so a picker index can
        /// be used to find the matching Id.
        /// </summary>
        public ObservableCollection<string> Kategoriler { get; } = new();

        /// <summary>
        /// Property names match regardless of case, and numbers sent as strings are accepted, so
        /// "id":"7" still reads into an int property.
        /// </summary>
        private readonly JsonSerializerOptions _jsonOptions = new()
        {
            PropertyNameCaseInsensitive = true,
            NumberHandling = JsonNumberHandling.AllowReadingFromString
        };

        /// <summary>
        /// Holds the full category objects in the same order as Kategoriler; OnKategoriChanged uses
        /// the picker index to pick the Id from here.
        /// </summary>
        private List<Kategori> _categories = new();
        /// <summary>
        /// Set after a logout is sent, so that OnAppearing knows it must send a login again.
        /// </summary>
        private bool _cikisGonderildi;

        public MainPage()
        {
            InitializeComponent();
            // The page becomes the binding context before the loaders start, so bindings already
            // point at the collections when data arrives.
            BindingContext = this;

            // The returned Tasks are not awaited, so the loaders run concurrently and the
            // constructor returns before any data has arrived.
            LoadCategories();
            LoadServices();
            LoadComments();
            RegisterMobileUser("login");
            LoadStats();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // This runs every time the page disappears, including when a detail page is pushed on
            // top of it; OnAppearing sends the login again when the user comes back.
            RegisterMobileUser("logout");
            _cikisGonderildi = true;
        }

        // Sayfaya geri dönülünce çıkıştan sonra giriş yeniden gönderilir
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (_cikisGonderildi)
            {
                _cikisGonderildi = false;
                RegisterMobileUser("login");
            }
        }

        // --- Helpers ---
        private bool LooksLikeJson(string s)
        {
            // A null, empty or whitespace body counts as not JSON, so the caller shows its
            // "unexpected reply" alert.
            if (string.IsNullOrWhiteSpace(s)) return false;
            var t = s.TrimStart();
            // Only the first non-space character is checked, so a body like "{oops" passes here
            // and fails later during deserialization.
            return t.StartsWith("{") || t.StartsWith("[");
        }

        private async Task RegisterMobileUser(string action)
        {
            try
            {
                using HttpClient client = new();
                // The id is generated once and stored in Preferences, so every later login and
                // logout reuses the same device_id.
                string deviceId = Preferences.Get("DeviceId", null);
                if (string.IsNullOrEmpty(deviceId))
                {
                    deviceId = Guid.NewGuid().ToString();
                    Preferences.Set("DeviceId", deviceId);
                }

                var values = new[]
                {
                    new KeyValuePair<string, string>("device_id", deviceId),
                    new KeyValuePair<string, string>("action", action),
                };

                var content = new FormUrlEncodedContent(values);
                // The posted form has two fields, device_id and action. The reply body is read and
                // then discarded, and the empty catch swallows any failure, so registration never
                // shows an alert.
                var response = await client.PostAsync($"{Sunucu.Adres("https://dalvozo.example")}/api/register_mobile_user.php", content);
                var _ = await response.Content.ReadAsStringAsync();
            }
            catch (Exception)
            {
            }
        }

        private string Snippet(string s, int len = 800)
        {
            if (string.IsNullOrEmpty(s)) return string.Empty;
            // For example, a 1000-character body with len 800 gives its first 800 characters plus
            // "...", which is 803 characters in total.
            return s.Length > len ? s.Substring(0, len) + "..." : s;
        }

        // --- Categories ---
        private async Task LoadCategories()
        {
            try
            {
                using HttpClient client = new();
                var json = await client.GetStringAsync($"{Sunucu.Adres("https://dalvozo.example")}/api/kategoriler.php");

                if (!LooksLikeJson(json))
                {
                    await DisplayAlert("Sunucu Hatası", $"Kategoriler beklenmeyen cevap verdi:\n{Snippet(json)}", "Tamam");
                    return;
                }

                // A JSON null literal deserializes to null, which is replaced with an empty list.
                var cats = JsonSerializer.Deserialize<List<Kategori>>(json, _jsonOptions) ?? new List<Kategori>();
                _categories = cats;

                // Rebuilt from the same list that was just stored in _categories, so the names and
                // the objects stay index-aligned.
                Kategoriler.Clear();
                foreach (var c in cats)
                    Kategoriler.Add(c.Ad);

                // The first entry is selected only when at least one category came back; an empty
                // list leaves the picker selection as it was.
                if (cats.Count > 0)
                    KategoriPicker.SelectedIndex = 0; // ilk kategoriye otomatik götürür
            }
            catch (JsonException jex)
            {
                await DisplayAlert("JSON Hatası", "Kategoriler parse edilemedi: " + jex.Message, "Tamam");
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", "Kategoriler yüklenemedi: " + ex.Message, "Tamam");
            }
        }

        private async void OnKategoriChanged(object sender, EventArgs e)
        {
            if (KategoriPicker.SelectedIndex == -1) return;

            int index = KategoriPicker.SelectedIndex;
            // Guards against a picker index that falls outside the stored category objects.
            if (index < 0 || index >= _categories.Count) return;

            int kategoriId = _categories[index].Id;

            try
            {
                using HttpClient client = new();
                // The chosen category's Id is passed in the query string.
                string url = $"{Sunucu.Adres("https://dalvozo.example")}/api/ustalar.php?kategori_id={kategoriId}";
                string json = await client.GetStringAsync(url);
                // Bu arada başka kategori seçildiyse eski cevap listeyi ezmez
                if (KategoriPicker.SelectedIndex != index) return;

                // Sunucu JSON dışında bir şey dönüyorsa direkt göster
                if (!LooksLikeJson(json))
                {
                    await DisplayAlert("Sunucu Hatası", $"Ustalar beklenmeyen cevap verdi:\n{Snippet(json)}", "Tamam");
                    return;
                }

                // 1) Doğrudan dizi olarak parse dene
                List<UstaDashboardModel>? list = null;
                try
                {
                    // The first attempt treats the body as a bare array. An object root throws
                    // JsonException, which moves on to the wrapper format below.
                    list = JsonSerializer.Deserialize<List<UstaDashboardModel>>(json, _jsonOptions);
                }
                catch (JsonException)
                {
                    // 2) Belki { success: true, data: [...] } formatındadır, onu dene
                    try
                    {
                        using var doc = JsonDocument.Parse(json);
                        // Accepted only when the root is an object with an array "data" property,
                        // for example {"success":true,"data":[...]}; anything else shows up to
                        // 1000 characters of the body.
                        if (doc.RootElement.ValueKind == JsonValueKind.Object &&
                            doc.RootElement.TryGetProperty("data", out var dataEl) &&
                            dataEl.ValueKind == JsonValueKind.Array)
                        {
                            list = JsonSerializer.Deserialize<List<UstaDashboardModel>>(dataEl.GetRawText(), _jsonOptions);
                        }
                        else
                        {
                            await DisplayAlert("Beklenmeyen JSON (ustalar)", Snippet(json, 1000), "Tamam");
                            return;
                        }
                    }
                    catch (JsonException jex2)
                    {
                        await DisplayAlert("JSON Parse Hatası (ustalar)", jex2.Message, "Tamam");
                        return;
                    }
                }
                // Clearing happens only after a successful parse, so every failure path above
                // returns early and leaves the previous list on screen.
                Ustalar.Clear();
                
                // A body of "null" produces a null list, which is treated as empty.
                foreach (var u in list ?? Enumerable.Empty<UstaDashboardModel>())
                {
                    Ustalar.Add(u);
                }
            }
            catch (HttpRequestException hre)
            {
                await DisplayAlert("Ağ Hatası", hre.Message, "Tamam");
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", "Ustalar yüklenemedi: " + ex.Message, "Tamam");
            }
        }

        private async void OnUstaSelected(object sender, SelectionChangedEventArgs e)
        {
            // The as-cast yields null for items of any other type, and null items are ignored.
            var selected = e.CurrentSelection?.FirstOrDefault() as UstaDashboardModel;

            if (selected != null)
            {
                ((CollectionView)sender).SelectedItem = null;
                await Navigation.PushAsync(new UstaProfilePage(selected));
            }
        }

        // --- Services ---
        private async Task LoadServices()
        {
            try
            {
                using HttpClient client = new();
                var json = await client.GetStringAsync($"{Sunucu.Adres("https://dalvozo.example")}/api/services.php");

                if (!LooksLikeJson(json))
                {
                    await DisplayAlert("Sunucu Hatası", $"Hizmetler beklenmeyen cevap verdi:\n{Snippet(json)}", "Tamam");
                    return;
                }

                // Dizi veya {success,data:[...]} olabilir
                List<ServiceItem>? list = null;
                try
                {
                    // This uses the same array-first, then "data"-wrapper parsing as the craftsmen
                    // list.
                    list = JsonSerializer.Deserialize<List<ServiceItem>>(json, _jsonOptions);
                }
                catch (JsonException)
                {
                    try
                    {
                        using var doc = JsonDocument.Parse(json);
                        if (doc.RootElement.ValueKind == JsonValueKind.Object &&
                            doc.RootElement.TryGetProperty("data", out var dataEl) &&
                            dataEl.ValueKind == JsonValueKind.Array)
                        {
                            list = JsonSerializer.Deserialize<List<ServiceItem>>(dataEl.GetRawText(), _jsonOptions);
                        }
                        else
                        {
                            await DisplayAlert("Beklenmeyen JSON (hizmetler)", Snippet(json, 1000), "Tamam");
                            return;
                        }
                    }
                    catch (JsonException jex2)
                    {
                        await DisplayAlert("JSON Parse Hatası (hizmetler)", jex2.Message, "Tamam");
                        return;
                    }
                }

                Services.Clear();

                foreach (var item in list ?? Enumerable.Empty<ServiceItem>())
                {
                    // Image values that are not absolute URIs are prefixed with the server
                    // address, so "/img/a.png" becomes the address from Sunucu.Adres plus
                    // "/img/a.png".
                    if (!string.IsNullOrWhiteSpace(item.Image) &&
                        !Uri.IsWellFormedUriString(item.Image, UriKind.Absolute))
                    {
                        item.Image = $"{Sunucu.Adres("https://dalvozo.example")}/" + item.Image.TrimStart('/');
                    }
                    Services.Add(item);
                }
            }
            catch (JsonException jsonEx)
            {
                await DisplayAlert("JSON Hatası", "Hizmetler parse edilemedi: " + jsonEx.Message, "Tamam");
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", "Hizmetler yüklenemedi: " + ex.Message, "Tamam");
            }
        }

        // XAML'da: <Frame.GestureRecognizers> <TapGestureRecognizer Tapped="OnServiceTapped" /> </Frame.GestureRecognizers>
        private async void OnServiceTapped(object sender, EventArgs e)
        {
            // The service is looked up in order from the tap parameter, then the sender as an
            // Element, then the sender as a BindableObject; the first match wins.
            ServiceItem? svc = null;

            // 1) TapGestureRecognizer üzerinden Parameter taşındıysa kullan
            if (e is TappedEventArgs tapArgs && tapArgs.Parameter is ServiceItem svcParam)
            {
                svc = svcParam;
            }

            // 2) Sender Element ise BindingContext'i al
            if (svc == null && sender is Element elem && elem.BindingContext is ServiceItem svcFromElem)
            {
                svc = svcFromElem;
            }

            // 3) Sender BindableObject ise BindingContext'i al
            if (svc == null && sender is BindableObject bo && bo.BindingContext is ServiceItem svcFromBO)
            {
                // This also covers senders that are BindableObject but not Element, which the
                // previous check would miss.
                svc = svcFromBO;
            }

            if (svc != null)
            {
                // The numeric Id is passed to the detail page as a string.
                await Navigation.PushAsync(new ServiceDetailPage
                {
                    ServiceId = svc.Id.ToString()
                });
            }
            else
            {
                // Reached when none of the three sources carried a ServiceItem.
                await DisplayAlert("Hata", "Hizmet bilgisi alınamadı ❌", "Tamam");
            }
        }

        // --- Comments ---
        private async Task LoadComments()
        {
            try
            {
                using HttpClient client = new();
                var json = await client.GetStringAsync($"{Sunucu.Adres("https://dalvozo.example")}/api/comments.php");

                if (!LooksLikeJson(json))
                {
                    await DisplayAlert("Sunucu Hatası", $"Yorumlar beklenmeyen cevap verdi:\n{Snippet(json)}", "Tamam");
                    return;
                }

                List<YorumModel>? list = null;
                try
                {
                    // This is the same array-first, then "data"-wrapper fallback used for
                    // craftsmen and services.
                    list = JsonSerializer.Deserialize<List<YorumModel>>(json, _jsonOptions);
                }
                catch (JsonException)
                {
                    try
                    {
                        using var doc = JsonDocument.Parse(json);
                        if (doc.RootElement.ValueKind == JsonValueKind.Object &&
                            doc.RootElement.TryGetProperty("data", out var dataEl) &&
                            dataEl.ValueKind == JsonValueKind.Array)
                        {
                            list = JsonSerializer.Deserialize<List<YorumModel>>(dataEl.GetRawText(), _jsonOptions);
                        }
                        else
                        {
                            await DisplayAlert("Beklenmeyen JSON (Yorumlar)", Snippet(json, 1000), "Tamam");
                            return;
                        }
                    }
                    catch (JsonException jex2)
                    {
                        await DisplayAlert("JSON Parse Hatası (Yorumlar)", jex2.Message, "Tamam");
                        return;
                    }
                }

                Comments.Clear();
                
                foreach (var y in list ?? Enumerable.Empty<YorumModel>())
                {
                    Comments.Add(y);
                }
            }
            catch (JsonException jsonEx)
            {
                await DisplayAlert("JSON Hatası", "Yorumlar parse edilemedi: " + jsonEx.Message, "Tamam");
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", "Yorumlar yüklenemedi: " + ex.Message, "Tamam");
            }
        }

        private async void OnWebsiteClicked(object sender, EventArgs e)
        {
            // Opens the address with the platform's default handler, usually the browser.
            await Launcher.OpenAsync("https://dalvozo.example");
        }

        // --- Stats ---
        private async Task LoadStats()
        {
            try
            {
                using HttpClient client = new();
                var json = await client.GetStringAsync($"{Sunucu.Adres("https://dalvozo.example")}/api/stats.php");

                StatsResponse? stats = null;
                try
                {
                    // No LooksLikeJson check is made here, so a non-JSON body fails at this point.
                    // Any exception, not only JsonException, shows the format message and stops.
                    stats = JsonSerializer.Deserialize<StatsResponse>(json, _jsonOptions);
                }
                catch (Exception)
                {
                    VisitorCountLabel.Text = "İstatistikler beklenmeyen formatta geldi";
                    return;
                }

                // The labels are filled only when Success is true; otherwise only
                // VisitorCountLabel changes, to show the failure text.
                if (stats != null && stats.Success)
                {
                    TotalUstaLabel.Text = stats.TotalUsta.ToString();
                    TotalServiceLabel.Text = stats.TotalService.ToString();
                    TotalCommentLabel.Text = stats.TotalComment.ToString();
                    VisitorCountLabel.Text = $"Ziyaretçi Sayısı: {stats.VisitorCount}";

                    ActiveUsersLabel.Text = $"Aktif Kullanıcılar: {stats.ActiveUsersMobile}";
                    // The percent sign is appended as plain text after the value.
                    SatisfactionLabel.Text = $"Memnuniyet Oranı: {stats.SatisfactionRate}%";
                    RequestsLabel.Text = $"Talep Sayısı: {stats.RequestsCount}";
                }
                else
                {
                    VisitorCountLabel.Text = "İstatistikler yüklenemedi (success=false)";
                }
            }
            catch (Exception ex)
            {
                // Network and other errors go into VisitorCountLabel instead of an alert, unlike
                // the other loaders.
                VisitorCountLabel.Text = "İstatistikler yüklenemedi: " + ex.Message;
            }
        }

        // Opsiyonel programatik tetik
        private async void OnServiceSelected(int serviceId)
        {
            // This pushes the same detail page as OnServiceTapped, but takes the service id
            // directly as an integer.
            await Navigation.PushAsync(new ServiceDetailPage
            {
                ServiceId = serviceId.ToString()
            });
        }
    }
}
