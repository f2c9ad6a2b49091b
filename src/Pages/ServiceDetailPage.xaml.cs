/*
 * Shows one service's details, using the numeric id passed in through navigation. Each time the
 * page appears, it fetches a JSON record over HTTP and fills the labels, the image, the advantages
 * list, the FAQ list and a price picker. The loaded record is kept in a field so that the picker's
 * selection handler can look up the price at the index the user chose. Any fetch or parse error is
 * shown to the user in an alert.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace Dalvozo.Pages
{
    [QueryProperty(nameof(ServiceId), "serviceId")]
    public partial class ServiceDetailPage : ContentPage
    {
        /// <summary>
        /// Set from the "serviceId" navigation query parameter as raw text; it is parsed only in
        /// OnAppearing.
        /// </summary>
        public string ServiceId { get; set; } = string.Empty;
        /// <summary>
        /// Null until a load succeeds; PricePicker_SelectedIndexChanged reads its Prices to map a
        /// picker index to a price.
        /// </summary>
        private ServiceDetail _detail;

        /// <summary>
        /// Case-insensitive matching lets lowercase JSON keys such as "title" bind to Title.
        /// </summary>
        private readonly JsonSerializerOptions _jsonOptions = new()
        {
            PropertyNameCaseInsensitive = true
        };

        public ServiceDetailPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, so the data is fetched again each time. A non-numeric or
            // empty id silently skips loading.
            if (int.TryParse(ServiceId, out int id))
            {
                LoadServiceDetail(id);
            }
        }

        // Sunucudan hizmet detayını çek ve arayüzde göster
        private async Task LoadServiceDetail(int id)
        {
            try
            {
                using var client = new HttpClient();
                var response = await client.GetStringAsync($"{Sunucu.Adres("https://hizmet.example")}/api/service_detail.php?id={id}");
                var detail = JsonSerializer.Deserialize<ServiceDetail>(response, _jsonOptions);

                // A JSON body of literal null deserializes to null, which is reported as "not
                // found" rather than as an error.
                if (detail == null)
                {
                    await DisplayAlert("Bilgi", "Hizmet detayı bulunamadı.", "Tamam");
                    return;
                }

                _detail = detail;
                ServiceTitle.Text = detail.Title;
                ServiceDescription.Text = detail.Description;

                // --- Görsel Normalizasyon ---
                string img = detail.Image ?? string.Empty;
                // Absolute URLs are used as given. Relative paths are appended to the server
                // address with leading slashes trimmed, so "/img/a.png" and "img/a.png" give the
                // same URL.
                ServiceImage.Source = !string.IsNullOrWhiteSpace(img) && Uri.IsWellFormedUriString(img, UriKind.Absolute)
                    ? img
                    : $"{Sunucu.Adres("https://hizmet.example")}/" + img.TrimStart('/');

                // Amaç
                ServicePurpose.Text = string.IsNullOrWhiteSpace(detail.Purpose) ? "Açıklama yok." : detail.Purpose;

                // Neden dalvozo
                WhyDalvozo.Text = string.IsNullOrWhiteSpace(detail.WhyDalvozo)
                    ? "Dalvozo ile hizmet almak artık çok kolay. Belgeli ustalar, gerçek müşteri yorumları ve şeffaf fiyatlandırma ile güvenli bir deneyim sunuyoruz."
                    : detail.WhyDalvozo;

                // Avantajlar
                AdvantagesLayout.Children.Clear();
                // The layouts are cleared first because reloading on each appearance would
                // otherwise add duplicate rows.
                foreach (var adv in detail.Advantages)
                {
                    AdvantagesLayout.Children.Add(new Label
                    {
                        Text = adv,
                        FontSize = 14,
                        TextColor = Colors.Gray,
                        LineBreakMode = LineBreakMode.WordWrap
                    });
                }

                // Sıkça Sorulan Sorular
                FaqLayout.Children.Clear();
                foreach (var faq in detail.Faq)
                {
                    FaqLayout.Children.Add(new Label
                    {
                        Text = $"{faq.Key}: {faq.Value}",
                        FontSize = 15,
                        TextColor = Color.FromArgb("#37474F"),
                        LineBreakMode = LineBreakMode.WordWrap
                    });
                }

                // Fiyatları dropdown'a doldur
                PricePicker.Items.Clear();
                // Items are added in Prices order, so picker index i matches Prices[i]. With no
                // prices, a single placeholder item is added; selecting it matches nothing,
                // because Prices.Count is 0.
                if (detail.Prices != null && detail.Prices.Count > 0)
                {
                    foreach (var p in detail.Prices)
                        PricePicker.Items.Add(p.Aciklama);
                }
                else
                {
                    PricePicker.Items.Add("Fiyat bilgisi bulunamadı");
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", $"Detay yüklenemedi: {ex.Message}", "Tamam");
            }
        }

        // Dropdown seçimi değiştiğinde fiyat göster
        private void PricePicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_detail == null || _detail.Prices == null) return;
            int index = PricePicker.SelectedIndex;
            // Example: with three prices, choosing index 2 shows Prices[2].Fiyat. Index -1, which
            // a cleared picker reports, leaves the label unchanged.
            if (index >= 0 && index < _detail.Prices.Count)
            {
                var priceItem = _detail.Prices[index];
                SelectedPriceLabel.Text = $"Fiyat: {priceItem.Fiyat} TL";
                SelectedPriceLabel.IsVisible = true;
            }
        }

        private async void OnCreateRequestClicked(object sender, EventArgs e)
        {
            // Opens the request form without passing the service or the selected price.
            await Navigation.PushAsync(new TalepFormPage());
        }

        /// <summary>
        /// Fields bind from the JSON response; their defaults apply only when a key is absent.
        /// </summary>
        public class ServiceDetail
        {
            public string Title { get; set; } = string.Empty;
            public string Description { get; set; } = string.Empty;
            public string Image { get; set; } = string.Empty;
            public string Purpose { get; set; } = string.Empty;
            public string WhyDalvozo { get; set; } = string.Empty;
            public List<string> Advantages { get; set; } = new();
            public Dictionary<string, string> Faq { get; set; } = new();
            public List<PriceItem> Prices { get; set; } = new();
        }

        public class PriceItem
        {
            /// <summary>
            /// Kept as text and shown unformatted, followed by the currency suffix.
            /// </summary>
            public string Fiyat { get; set; } = string.Empty;
            public string Aciklama { get; set; } = string.Empty;
        }
    }
}
