/*
 * Walks through each user task as typed device commands in a session backed by the stub server.
 * Komut returns the screen text after its commands. The asserts then read the stub's Depo,
 * Preferences or SecureStorage to confirm what the app actually sent.
 */
using System.Net.Http;
using Dalvozo.Pages;

namespace Dalvozo.Tests
{
    // Her iş için bir test: kullanıcının yaptığı gibi cihaz komutlarıyla, sunucu yerine geçenle
    public class IsTestleri
    {
        [Fact]
        public void J1_baslangic_ana_sekme_ve_rotalar()
        {
            using var o = new Oturum();
            Assert.IsType<MainPage>(o.Sayfa);
            var sekmeler = o.Cihaz.Kabuk.Items[0].Items.Select(b => b.CurrentItem.Route).ToList();
            // The four tabs must appear in this order. The admin dashboard is a separate shell
            // item that stays hidden until login, so going to it beforehand leaves the login page
            // open.
            Assert.Equal(new[] { "MainPage", "UstaLoginPage", "SupportPage", "KvkkPage" }, sekmeler);
            Assert.False(o.Cihaz.Kabuk.FindByName<ShellItem>("AdminDashboardTab").IsVisible);
            o.Komut("go //AdminLoginPage");
            Assert.IsType<AdminLoginPage>(o.Sayfa);
            // Gizli admin sekmesine girişten önce gidilemez
            o.Komut("go //AdminDashboardPage");
            Assert.IsType<AdminLoginPage>(o.Sayfa);
            o.Komut("go //MainPage");
            Assert.IsType<MainPage>(o.Sayfa);
            Assert.Empty(o.Cihaz.Hatalar);
        }

        [Fact]
        public void J2_kategoriler_ve_ustalari()
        {
            using var o = new Oturum();
            string ekran = o.Ekran;
            // Categories appear in the stub's order with entry 0 starred, and the ustalar listed
            // first belong to that category. Picking entry 2 replaces the list.
            Assert.Contains("*0) Elektrik 1) Tesisat 2) Boya Badana", ekran);
            Assert.Contains("• Ahmet Yılmaz", ekran);
            Assert.Contains("• Mehmet Demir", ekran);
            ekran = o.Komut("pick KategoriPicker 2");
            Assert.Contains("• Zeynep Kaya", ekran);
            Assert.DoesNotContain("Ahmet Yılmaz", ekran);
        }

        [Fact]
        public void J3_usta_profili()
        {
            using var o = new Oturum();
            string ekran = o.Komut("select UstalarList 0");
            Assert.IsType<UstaProfilePage>(o.Sayfa);
            Assert.Contains("Ahmet Yılmaz", ekran);
            Assert.Contains("Elektrik", ekran);
            Assert.Contains("Ortalama Puan: 4.0", ekran);
            Assert.Contains($"(resim {o.Adres}/uploads/bos.png)", ekran);
            Assert.Contains("İş iyi ama geç geldi.", ekran);
            // Sunucu resim yolunu baştaki eğik çizgiyle de verebilir
            ekran = o.Komut("back", "pick KategoriPicker 2", "select UstalarList 0");
            Assert.Contains($"(resim {o.Adres}/uploads/bos.png)", ekran);
        }

        [Fact]
        public void J4_yorum_yazma()
        {
            using var o = new Oturum();
            // The stored row shows that the second list entry is usta Id 2 and that the slider
            // value 5 is sent as Puan.
            string ekran = o.Komut("select UstalarList 1", "type IsimEntry Deniz", "type YorumEntry Çok memnun kaldım", "slide PuanSlider 5", "tap Gönder");
            Assert.Contains("!! Başarılı: Yorumunuz kaydedildi.", ekran);
            Assert.Contains("Çok memnun kaldım", ekran);
            var yorum = o.Depo.Yorumlar.Last();
            Assert.Equal((2, "Deniz", 5), (yorum.UstaId, yorum.YorumcuAd, yorum.Puan));
        }

        [Fact]
        public void J5_hizmetler_ve_detay()
        {
            using var o = new Oturum();
            Assert.Contains("• Su Tesisatı", o.Ekran);
            string ekran = o.Komut("tap Elektrik Tesisatı");
            Assert.IsType<ServiceDetailPage>(o.Sayfa);
            foreach (var metin in new[] { "Elektrik Tesisatı ve Arıza", "Priz, sigorta", "güvenle gidermek", "aynı gün servis", "Garantili işçilik",
                         "Ne kadar sürer?: Çoğu iş bir saatte biter.", "0) Priz montajı 1) Sigorta kutusu", $"(resim {o.Adres}/uploads/bos.png)" })
                Assert.Contains(metin, ekran);
            Assert.Contains("Fiyat: 1200 TL", o.Komut("pick PricePicker 1"));
        }

        [Fact]
        public void J6_talep_olusturma()
        {
            using var o = new Oturum();
            string ekran = o.Komut("tap Boya Badana", "tap Talep Oluştur");
            // The send button starts disabled until the consent box is checked. The category
            // picker starts at entry 0 even though the form was opened from the Boya Badana
            // service.
            Assert.Contains("[Talep Gönder] (pasif)", ekran);
            Assert.Contains("*0) Elektrik", ekran);
            ekran = o.Komut("check BilgilendirmeCheck", "pick KategoriPicker 2", "type AdEntry Veli", "type TelefonEntry 05551112233", "type AciklamaEditor Salon", "tap Talep Gönder");
            Assert.Contains("!! Başarılı: Talebiniz alındı.", ekran);
            Assert.IsType<ServiceDetailPage>(o.Sayfa);
            var talep = Assert.Single(o.Depo.Talepler);
            Assert.Equal(("Veli", "Boya Badana", "Salon"), (talep.Musteri, talep.Kategori, talep.Aciklama));
            // The stub fills Ustalar with every usta whose categories include the id of the
            // category named in the request; here that is only usta 3.
            Assert.Equal(new[] { 3 }, talep.Ustalar);
        }

        [Fact]
        public void J7_musteri_yorumlari()
        {
            using var o = new Oturum();
            string ekran = o.Ekran;
            Assert.Contains("Elif S.", ekran);
            Assert.Contains("★★★★☆", ekran);
            // The stub sorts comments by CreatedAt descending, then by Id, so the newer text must
            // appear first.
            Assert.True(ekran.IndexOf("Boya çok düzgün oldu.") < ekran.IndexOf("Çok hızlı ve temiz çalıştı."));
        }

        [Fact]
        public void J8_platform_istatistikleri()
        {
            using var o = new Oturum();
            string ekran = o.Ekran;
            // Line endings are normalized so the label and the count on the next line match on any
            // platform.
            Assert.Contains("Toplam Usta\n     3", ekran.ReplaceLineEndings("\n"));
            // With three comments, 67 is round(100 * 2 / 3), so exactly two of them score 4 or
            // more.
            Assert.Contains("Memnuniyet Oranı: 67%", ekran);
            Assert.Contains("Talep Sayısı: 0", ekran);
            // visitorCount is the number of distinct device ids the stub holds, so the pattern
            // accepts either 0 or 1.
            Assert.Matches("Ziyaretçi Sayısı: [01]", ekran);
        }

        [Fact]
        public void J9_cihaz_kaydi_giris_ve_cikis()
        {
            using var o = new Oturum();
            string cihazId = Preferences.Get("DeviceId", "");
            // Registration uses the id kept in Preferences, and the stub keys devices by that id.
            // Later calls therefore overwrite that device's action rather than adding entries.
            Assert.Equal("login", o.Depo.Cihazlar[cihazId]);
            // Leaving the main page reports logout and coming back reports login, both under the
            // same device id.
            o.Komut("select UstalarList 0");
            Assert.Equal("logout", Assert.Single(o.Depo.Cihazlar).Value);
            Assert.Equal(cihazId, Preferences.Get("DeviceId", ""));
            o.Komut("back");
            Assert.Equal("login", o.Depo.Cihazlar[cihazId]);
        }

        [Fact]
        public void J10_web_sitesi()
        {
            using var o = new Oturum();
            Assert.Contains(">> Açıldı: https://dalvozo.example/", o.Komut("tap Web Sitemizi"));
        }

        [Fact]
        public void J11_destek_mesaji()
        {
            using var o = new Oturum();
            string ekran = o.Komut("go //SupportPage", "type AdEntry Ayla", "type EmailEntry a@b.example", "type KonuEntry Soru", "type MesajEditor Merhaba", "tap Gönder");
            Assert.Contains("!! Başarılı: Mesajınız alındı", ekran);
            Assert.Equal("Merhaba", Assert.Single(o.Depo.DestekMesajlari)["mesaj"]);
        }

        [Fact]
        public void J12_kvkk_ve_gizli_admin_girisi()
        {
            using var o = new Oturum();
            Assert.Contains("1. Veri Sorumlusu", o.Komut("go //KvkkPage"));
            o.Komut("tap KVKK Bilgilendirme");
            Assert.IsType<AdminLoginPage>(o.Sayfa);
        }

        [Fact]
        public void J13_admin_girisi()
        {
            using var o = new Oturum();
            string ekran = o.Komut("go //AdminLoginPage", "type UsernameEntry admin", "type PasswordEntry dalvozo123", "tap Giriş Yap");
            Assert.IsType<AdminDashboardPage>(o.Sayfa);
            Assert.True(o.Cihaz.Kabuk.FindByName<ShellItem>("AdminDashboardTab").IsVisible);
            // The token the app keeps in SecureStorage must be the single token the stub issued.
            Assert.Equal(Assert.Single(o.Depo.Tokenlar), SecureStorage.GetAsync("admin_token").Result);
            Assert.Contains("• 2026-12-01", ekran);
        }

        [Fact]
        public void J14_admin_paneli_belgeler_ve_cikis()
        {
            using var o = new Oturum();
            o.Komut("go //AdminLoginPage", "type UsernameEntry admin", "type PasswordEntry dalvozo123", "tap Giriş Yap", "tap Kimlik");
            var belge = Assert.IsType<BelgeGosterPage>(o.Sayfa);
            Assert.Contains("belge.pdf", o.Ekran);
            o.Komut("tap Kapat", "tap Çıkış");
            Assert.IsType<AdminLoginPage>(o.Sayfa);
            // The stub reads the token from the Bearer header, so an empty set shows the app sent
            // the stored token with its logout.
            Assert.Empty(o.Depo.Tokenlar);
            Assert.Equal("", SecureStorage.GetAsync("admin_token").Result);
            // Sunucuya ulaşılamasa da çıkış cihazda oturumu kapatır
            o.Komut("type UsernameEntry admin", "type PasswordEntry dalvozo123", "tap Giriş Yap");
            // Nothing answers on port 1. The test relies on the app reading this variable again
            // for the logout call.
            Environment.SetEnvironmentVariable("DALVOZO_API", "http://127.0.0.1:1");
            Assert.Contains("!! Hata: Çıkış yapılamadı", o.Komut("tap Çıkış"));
            Assert.IsType<AdminLoginPage>(o.Sayfa);
            Assert.Equal("", SecureStorage.GetAsync("admin_token").Result);
        }

        [Fact]
        public void J15_belge_goruntuleyici_pdf()
        {
            using var o = new Oturum();
            string ekran = o.Komut("go //AdminLoginPage", "type UsernameEntry admin", "type PasswordEntry dalvozo123", "tap Giriş Yap", "tap Başvuru");
            // The pattern expects a generated file name of hex digits and dashes that keeps the
            // .pdf extension.
            Assert.Matches(@">> Dosya açıldı: [0-9a-f-]+\.pdf \(329 bayt\)", ekran);
            Assert.Matches(@">> Paylaşıldı: [0-9a-f-]+\.pdf \(329 bayt\)", o.Komut("tap Paylaş"));
            // Downloading here only reports a temporary file under the cache directory.
            Assert.Contains("!! İndirildi: Geçici dosya: " + FileSystem.CacheDirectory, o.Komut("tap İndir"));
            Assert.Contains(">> Dosya açıldı:", o.Komut("tap Aç"));
            o.Komut("tap Kapat");
            Assert.IsType<AdminDashboardPage>(o.Sayfa);
        }

        [Fact]
        public void J16_usta_girisi()
        {
            using var o = new Oturum();
            string ekran = o.Komut("go //UstaLoginPage", "type TcEntry 33333333330", "type TelefonEntry 05550000003", "tap Giriş Yap");
            // The stub accepts the matching TC and phone, and its welcome text names the usta. The
            // dashboard then lists that usta's comments.
            Assert.Contains("!! Giriş: Hoş geldiniz, Zeynep Kaya", ekran);
            Assert.IsType<UstaDashboardPage>(o.Sayfa);
            Assert.Contains("Elif S.", ekran);
        }

        [Fact]
        public void J17_usta_basvurusu()
        {
            using var o = new Oturum();
            string ekran = o.Komut("go //UstaLoginPage", "tap Başvuru Yap", "type AdEntry Hasan", "type SoyadEntry Öz", "type TcEntry 44444444440",
                "type TelefonEntry 05554444444", "pick KategoriPicker 1", "tap Başvur");
            Assert.Contains("!! Başarılı: Başvurunuz alındı.", ekran);
            Assert.IsType<UstaDashboardPage>(o.Sayfa);
            var usta = o.Depo.Ustalar.Last();
            // Id 4 comes from the stub taking the largest existing Id plus one, not the count.
            // Picker entry 1 is category Id 2.
            Assert.Equal((4, "Hasan"), (usta.Id, usta.Ad));
            Assert.Equal(new[] { 2 }, usta.Kategoriler);
            // The new usta is in the stub's list at once, so the main page shows them under that
            // category.
            Assert.Contains("Hasan Öz", o.Komut("go //MainPage", "pick KategoriPicker 1"));
        }

        [Fact]
        public void J18_usta_paneli()
        {
            using var o = new Oturum();
            // The request is posted straight to the stub with the category given by name, so
            // matching it to ustalar happens on the stub.
            using (var http = new HttpClient())
                http.PostAsync(o.Adres + "/api/talep_olustur.php", new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    { "ad", "Selin" }, { "soyad", "Ak" }, { "telefon", "0555" }, { "kategori", "Elektrik" }, { "aciklama", "Priz yandı" }
                })).Result.EnsureSuccessStatusCode();
            string ekran = o.Komut("go //UstaLoginPage", "type TcEntry 11111111110", "type TelefonEntry 05550000001", "tap Giriş Yap");
            // The dashboard title joins category and description with a colon, the customer is ad
            // and soyad together, and the stub marks every request Yeni.
            foreach (var metin in new[] { "• Elektrik: Priz yandı", "Selin Ak", "Yeni", $"(resim {o.Adres}/uploads/bos.png)", "Ayşe K." })
                Assert.Contains(metin, ekran);
        }
    }
}
