/*
 * Shows a request form whose category picker is filled from the server each time the page appears,
 * and posts the form as URL-encoded fields. The submit button starts disabled and follows the
 * consent checkbox. _kategoriList and the picker items are built in one loop, so a picker index
 * maps straight to a category. After a successful post, and on the hardware back key, the page
 * pops itself when it is on top of the modal or navigation stack.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel;

namespace Dalvozo.Pages
{
    public partial class TalepFormPage : ContentPage
    {
        // Kategori listesi: (ID, Ad)
        private List<(int Id, string Ad)> _kategoriList = new List<(int Id, string Ad)>();

        public TalepFormPage()
        {
            InitializeComponent();
            // BilgilendirmeCheck_CheckedChanged is the only place that enables the button again.
            TalepButton.IsEnabled = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The task is discarded, so OnAppearing returns at once. LoadCategoriesAsync catches
            // its own exceptions and reruns on every appearance.
            _ = LoadCategoriesAsync();   // async çağrı
        }

        // Dinamik kategori yükleme
        private async Task LoadCategoriesAsync()
        {
            try
            {
                using var client = new HttpClient();
                string json = await client.GetStringAsync($"{Sunucu.Adres("https://dalvozo.com")}/api/kategoriler.php");

                // A blank response, a null result or an empty array ends the load early and keeps
                // the previous list and picker items.
                if (string.IsNullOrWhiteSpace(json))
                    return;

                var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                var list = JsonSerializer.Deserialize<List<KategoriDto>>(json, options);

                if (list == null || list.Count == 0)
                    return;

                _kategoriList = new List<(int, string)>();
                var names = new List<string>();

                foreach (var k in list)
                {
                    // A JSON null for the name overrides Ad's empty default, so both lists fall
                    // back to an empty string. Both lists keep the same order, which lets a picker
                    // index pick the matching tuple.
                    _kategoriList.Add((k.Id, k.Ad ?? ""));
                    names.Add(k.Ad ?? "");
                }

                // UI thread'de Picker'ı doldur
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    // Picker items are set on the UI thread because the awaited download may
                    // resume off it. Index 0 preselects the first category.
                    KategoriPicker.ItemsSource = names;
                    if (names.Count > 0)
                        KategoriPicker.SelectedIndex = 0;
                });
            }
            catch (Exception)
            {
                // Sessiz geç: kategori yüklenemezse liste boş kalır
            }
        }

        // Fiziksel geri tuşunda önceki sayfaya dön
        protected override bool OnBackButtonPressed()
        {
            _ = HandleBackAsync();
            // Returning true suppresses the default back action, so the async handler alone
            // decides how to leave.
            return true;
        }

        // Geriye gitme ortak metodu
        private async Task HandleBackAsync()
        {
            try
            {
                // Modal içindeysek
                if (Navigation != null && Navigation.ModalStack?.Count > 0)
                {
                    // The topmost modal is the last entry, for example index 1 when two are
                    // stacked. The page also counts as on top when it is the current page of a
                    // modal NavigationPage.
                    var topModal = Navigation.ModalStack[Navigation.ModalStack.Count - 1];
                    if (topModal == this ||
                        (topModal is NavigationPage np && np.CurrentPage == this))
                    {
                        await Navigation.PopModalAsync();
                        return;
                    }
                }

                // Normal stack
                if (Navigation != null && Navigation.NavigationStack?.Count > 1)
                {
                    var last = Navigation.NavigationStack[Navigation.NavigationStack.Count - 1];
                    // A stack count of one means there is nothing to go back to, so popping needs
                    // at least two entries with this page last.
                    if (last == this)
                    {
                        await Navigation.PopAsync();
                        return;
                    }
                }

                await DisplayAlert("Bilgi", "Önceki sayfa yok veya geri yapılamıyor.", "Tamam");
            }
            catch (Exception)
            {
                await DisplayAlert("Hata", "Geri dönme işlemi sırasında hata oluştu.", "Tamam");
            }
        }

        // Onay checkbox'ı olayı
        private void BilgilendirmeCheck_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // Metin görünürlüğü onay durumunu izler
            BilgilendirmeMetni.IsVisible = e.Value;

            // Buton sadece onaylıysa aktif olacak
            TalepButton.IsEnabled = e.Value;
        }

        // Talep gönder butonu olayı
        private async void OnTalepGonderClicked(object sender, EventArgs e)
        {
            string ad = AdEntry.Text?.Trim() ?? "";
            string soyad = SoyadEntry.Text?.Trim() ?? "";
            string kategoriAdi = "";
            // The bounds check covers SelectedIndex -1, as when categories never loaded, and then
            // sends an empty category.
            if (KategoriPicker.SelectedIndex >= 0 && KategoriPicker.SelectedIndex < _kategoriList.Count)
            {
                kategoriAdi = _kategoriList[KategoriPicker.SelectedIndex].Ad; // api 'kategori' alanına isim yolluyoruz
            }
            string adres = AdresEntry.Text?.Trim() ?? "";
            string telefon = TelefonEntry.Text?.Trim() ?? "";
            string aciklama = AciklamaEditor.Text?.Trim() ?? "";

            // Only name and phone are required after trimming. Surname, category, address and
            // description may go out empty.
            if (string.IsNullOrWhiteSpace(ad) || string.IsNullOrWhiteSpace(telefon))
            {
                await DisplayAlert("Hata", "Ad ve telefon zorunludur.", "Tamam");
                return;
            }

            try
            {
                using var client = new HttpClient();
                var values = new Dictionary<string, string>
                {
                    { "ad", ad },
                    { "soyad", soyad },
                    { "kategori", kategoriAdi },
                    { "adres", adres },
                    { "telefon", telefon },
                    { "aciklama", aciklama }
                };

                using var content = new FormUrlEncodedContent(values);
                var response = await client.PostAsync($"{Sunucu.Adres("https://dalvozo.com")}/api/talep_olustur.php", content);
                var body = await response.Content.ReadAsStringAsync();

                // Success is judged by a plain substring search for "success":true in the raw
                // body, not by the HTTP status or a JSON parse. Any other body shows the failure
                // alert.
                if (!string.IsNullOrWhiteSpace(body) && body.Contains("\"success\":true"))
                {
                    await DisplayAlert("Başarılı", "Talebiniz alındı. Ustalar sizinle iletişime geçecek.", "Tamam");

                    // Önceki sayfaya dön
                    if (Navigation != null && Navigation.ModalStack?.Count > 0)
                    {
                        var top = Navigation.ModalStack[Navigation.ModalStack.Count - 1];
                        if (top == this ||
                            (top as NavigationPage)?.CurrentPage == this)
                        {
                            await Navigation.PopModalAsync();
                            return;
                        }
                    }

                    if (Navigation != null && Navigation.NavigationStack?.Count > 1)
                    {
                        var last = Navigation.NavigationStack[Navigation.NavigationStack.Count - 1];
                        if (last == this)
                        {
                            await Navigation.PopAsync();
                            return;
                        }
                    }

                    // This is reached when this page tops neither stack. HandleBackAsync repeats
                    // the same checks and ends in its informational alert.
                    await HandleBackAsync();
                }
                else
                {
                    await DisplayAlert("Hata", "Talep gönderilemedi.", "Tamam");
                }
            }
            catch (Exception ex)
            {
                // Connection failures and exceptions from the awaited calls land here, and the
                // exception message is shown to the user.
                await DisplayAlert("Hata", "Sunucuya bağlanırken sorun oluştu: " + ex.Message, "Tamam");
            }
        }

        // Kategori DTO
        private class KategoriDto
        {
            public int Id { get; set; }
            public string Ad { get; set; } = string.Empty;
        }
    }
}
