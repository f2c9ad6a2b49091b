/*
 * Drives the app through its failure branches. One test swaps in a fake server that sends
 * malformed answers. The other tests run a session on the stub server and enter empty, wrong or
 * duplicate input. Each test then checks the message shown on screen and, where it matters, that
 * the stub's store was left unchanged.
 */
using Dalvozo.Pages;

namespace Dalvozo.Tests
{
    // İşlerin dayandığı dallar ve hata yolları
    public class HataYoluTestleri
    {
        [Fact]
        public void MainPage_cevap_bicimleri()
        {
            // Each request path, query string included, maps to a raw body. The cases are a bare
            // array, a data wrapper, an unknown key, HTML and success=false, and any other path
            // gets {}.
            using var sahte = new SahteSunucu(yol => yol switch
            {
                "/api/kategoriler.php" => """[{"id":1,"ad":"Çatı"},{"id":2,"ad":"Bahçe"}]""",
                "/api/ustalar.php?kategori_id=1" => """{"success":true,"data":[{"id":5,"ad":"Veri","soyad":"Sarmalı"}]}""",
                "/api/ustalar.php?kategori_id=2" => """{"success":true,"data":[{"id":"bozuk"}]}""",
                "/api/services.php" => """{"success":true,"liste":[]}""",
                "/api/comments.php" => "<html>Hata</html>",
                "/api/stats.php" => """{"success":false}""",
                _ => "{}"
            });
            using var o = new Oturum(sahte.Adres);
            string ekran = o.Ekran;
            Assert.Contains("• Veri Sarmalı", ekran);
            Assert.Contains("!! Beklenmeyen JSON (hizmetler): {\"success\":true,\"liste\":[]}", ekran);
            // Line breaks are turned into spaces before matching, so the check holds even if the
            // message wraps across lines on screen.
            Assert.Contains("!! Sunucu Hatası: Yorumlar beklenmeyen cevap verdi: <html>Hata</html>", ekran.ReplaceLineEndings(" "));
            Assert.Contains("İstatistikler yüklenemedi (success=false)", ekran);

            ekran = o.Komut("pick KategoriPicker 1");
            Assert.Contains("!! JSON Parse Hatası (ustalar)", ekran);
            Assert.Contains("• Veri Sarmalı", ekran);
        }

        [Fact]
        public void Admin_bos_yanlis_giris_ve_reddedilen_token()
        {
            using var o = new Oturum();
            // An empty form is stopped before any request, with its own message. The wrong
            // password then gets the login answer from the stub.
            Assert.Contains("!! Hata: Email ve şifre giriniz.", o.Komut("go //AdminLoginPage", "tap Giriş Yap"));
            Assert.Contains("!! Hata: Kullanıcı adı veya şifre hatalı.", o.Komut("type UsernameEntry admin", "type PasswordEntry yanlis", "tap Giriş Yap"));
            Assert.IsType<AdminLoginPage>(o.Sayfa);

            o.Komut("type PasswordEntry dalvozo123", "tap Giriş Yap");
            // Clearing the stub's tokens makes the token still held on the device unknown to the
            // server, so the documents call is answered as an invalid session. The task from
            // LoadData is discarded, and the assertion reads the text that Bekle returns.
            o.Depo.Tokenlar.Clear();
            _ = ((AdminDashboardPage)o.Sayfa).LoadData();
            Assert.Contains("!! Hata: Oturum geçersiz, tekrar giriş yapın.", o.Bekle());

            o.Komut("go //AdminLoginPage", "tap Ana Sayfa");
            Assert.IsType<MainPage>(o.Sayfa);
        }

        [Fact]
        public void UstaLogin_bos_ve_yanlis()
        {
            using var o = new Oturum();
            Assert.Contains("!! Hata: TC ve Telefon gerekli.", o.Komut("go //UstaLoginPage", "type TcEntry 11111111110", "tap Giriş Yap"));
            // This TC belongs to a stored usta, but the stub needs TC and phone to match on the
            // same record, so the wrong phone fails.
            Assert.Contains("!! Hata: TC veya telefon hatalı.", o.Komut("type TelefonEntry 05550000009", "tap Giriş Yap"));
            Assert.IsType<UstaLoginPage>(o.Sayfa);
        }

        [Fact]
        public void Basvuru_bos_alan_ve_kayitli_tc()
        {
            using var o = new Oturum();
            Assert.Contains("!! Hata: Tüm alanları doldurun", o.Komut("go //UstaLoginPage", "tap Başvuru Yap", "type AdEntry Ali", "tap Başvur"));
            // No category is picked, yet the duplicate-TC answer still comes back. The stub checks
            // the fields and the category first, so the form must send a known category by
            // default. The TC is then rejected before anyone is added, so three ustalar remain.
            string ekran = o.Komut("type SoyadEntry Can", "type TcEntry 22222222220", "type TelefonEntry 0555", "tap Başvur");
            Assert.Contains("!! Hata: Bu TC ile kayıtlı bir usta var.", ekran);
            Assert.IsType<UstaRegisterPage>(o.Sayfa);
            Assert.Equal(3, o.Depo.Ustalar.Count);
        }

        [Fact]
        public void TalepForm_zorunlu_alanlar_ve_onay_kutusu()
        {
            using var o = new Oturum();
            o.Komut("tap Elektrik Tesisatı", "tap Talep Oluştur", "check BilgilendirmeCheck", "type AdEntry Veli");
            Assert.Contains("!! Hata: Ad ve telefon zorunludur.", o.Komut("tap Talep Gönder"));
            Assert.Contains("!! Hata: Ad ve telefon zorunludur.", o.Komut("type AdEntry  ", "type TelefonEntry 0555", "tap Talep Gönder"));
            // The second check clears the consent box, which disables the send button, so the tap
            // sends nothing and Talepler stays empty.
            Assert.Contains("[Talep Gönder] (pasif)", o.Komut("check BilgilendirmeCheck", "type AdEntry Veli", "tap Talep Gönder"));
            Assert.IsType<TalepFormPage>(o.Sayfa);
            Assert.Empty(o.Depo.Talepler);
        }

        [Fact]
        public void ServiceDetail_bilinmeyen_hizmet_ve_fiyatsiz_hizmet()
        {
            using var o = new Oturum();
            string ekran = o.Komut("tap Su Tesisatı", "pick PricePicker 0");
            Assert.Contains("0) Fiyat bilgisi bulunamadı", ekran);
            Assert.DoesNotContain("Fiyat:", ekran);
            Assert.Contains("Açıklama yok.", ekran);
            // With no image set, the image URL is the address followed by a bare slash.
            Assert.Contains($"(resim {o.Adres}/)", ekran);

            // Id 99 is unknown to the stub, which answers with a JSON null body.
            _ = o.Sayfa.Navigation.PushAsync(new ServiceDetailPage { ServiceId = "99" });
            Assert.Contains("!! Bilgi: Hizmet detayı bulunamadı.", o.Bekle());
        }

        [Fact]
        public void BelgeGoster_bos_adres_resim_ve_diger_dosya()
        {
            using var o = new Oturum();
            string ekran = o.Komut("go //AdminLoginPage", "type UsernameEntry admin", "type PasswordEntry dalvozo123", "tap Giriş Yap", "tap İmza");
            Assert.Contains("!! Hata: Dosya yolu boş.", ekran);
            Assert.IsType<AdminDashboardPage>(o.Sayfa);

            Assert.Contains($"(resim {o.Adres}/uploads/bos.png)", o.Komut("tap Profil"));
            Assert.Matches(@">> Dosya açıldı: [0-9a-f-]+\.txt \(\d+ bayt\)", o.Komut("tap Kapat", "tap Sicil"));
        }

        [Fact]
        public void UstaProfil_sunucunun_reddettigi_yorum()
        {
            using var o = new Oturum();
            // The stub checks the usta, then empty text, then the score, so an empty comment gets
            // this message whatever the slider holds, and the comment count stays at three.
            Assert.Contains("!! Hata: Yorum boş olamaz.", o.Komut("select UstalarList 0", "type IsimEntry Deniz", "tap Gönder"));
            Assert.Equal(3, o.Depo.Yorumlar.Count);
        }
    }
}
