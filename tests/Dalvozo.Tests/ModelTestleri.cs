/*
 * Unit tests that turn JSON into WorkModel and YorumModel and check the values these models
 * derive. For WorkModel they cover which image-path alias wins, how stored paths become absolute
 * URLs on the server base, and how document links are built. For YorumModel they cover how the
 * commenter name is built, how the score becomes a row of stars, and how the score is read from
 * numbers, strings or other tokens. The only shared state is the Taban base address.
 */
using System.Text.Json;
using Dalvozo.Models;

namespace Dalvozo.Tests
{
    public class ModelTestleri
    {
        /// <summary>
        /// Computed once from Sunucu.Adres, so the expected URLs follow the same base the models
        /// use and no host is written into the assertions.
        /// </summary>
        private static readonly string Taban = Sunucu.Adres("https://dalvozo.example");

        [Fact]
        public void WorkModel_yol_takma_adlari_ve_adresleri()
        {
            // Takma adlar yol boşken doldurur; ilk dolu olan kalır, resim_yolu her zaman yazar
            var m = JsonSerializer.Deserialize<WorkModel>("""{"resim":"","image":"a.png","url":"b.png"}""")!;
            Assert.Equal("a.png", m.ResimYolu);
            m = JsonSerializer.Deserialize<WorkModel>("""{"url":"b.png","resim_yolu":"c.png","image":"d.png"}""")!;
            Assert.Equal("c.png", m.ResimYolu);

            Assert.Equal("dotnet_bot.png", new WorkModel().ImageUrl);
            // The host, the doubled uploads segment and the query string are all dropped, and only
            // the relative path is put onto Taban.
            Assert.Equal($"{Taban}/uploads/x.png", new WorkModel { ResimYolu = "http://eski.example/uploads/uploads/x.png?v=1" }.ImageUrl);
            Assert.Equal($"{Taban}/uploads/y.png", new WorkModel { ResimYolu = "uploads/uploads/y.png" }.ImageUrl);
            // A value with a malformed scheme makes ImageUrl throw instead of falling back to the
            // default image.
            Assert.Throws<UriFormatException>(() => new WorkModel { ResimYolu = "http//bozuk" }.ImageUrl);

            // RawPath keeps only the cleaned relative path, with no host and a single uploads
            // segment, and gives an empty string when no path is set.
            Assert.Equal("uploads/x.png", new WorkModel { ResimYolu = "https://h.example/uploads/uploads/x.png" }.RawPath);
            Assert.Equal("", new WorkModel().RawPath);

            var belge = JsonSerializer.Deserialize<WorkModel>("""{"kimlik_dosya":"https://cdn.example/k.pdf","adli_sicil_dosya":"/uploads/uploads/s.pdf","tarih":"2026-01-02"}""")!;
            // An absolute link to another host is kept as it is, while a root-relative upload path
            // is rebased onto Taban, as the next assertion shows.
            Assert.Equal("https://cdn.example/k.pdf", belge.KimlikUrl);
            Assert.Equal($"{Taban}/uploads/s.pdf", belge.SicilUrl);
            Assert.Equal("", belge.ImzaUrl);
            Assert.Equal("2026-01-02", belge.CreatedAt);
        }

        [Fact]
        public void YorumModel_ad_takma_adlar_ve_yildizlar()
        {
            var y = JsonSerializer.Deserialize<YorumModel>("""{"soyad":"Kaya","ad":"Ali","YorumMetni":"İyi","tarih":"2026","usta":"Ahmet","KategoriAdi":"Boya","puan":"4"}""")!;
            Assert.Equal("Ali Kaya", y.YorumcuAd);
            Assert.Equal(("İyi", "2026", "Ahmet", "Boya", 4d), (y.Icerik, y.CreatedAt, y.UstaAd, y.Kategori, y.Puan));
            // An explicit yorumcuAd takes precedence over the name built from ad and soyad.
            Assert.Equal("Veli", JsonSerializer.Deserialize<YorumModel>("""{"ad":"Ali","yorumcuAd":"Veli"}""")!.YorumcuAd);

            // Midpoints round to even, so 2.5 fills two stars and 3.5 fills four. Scores above
            // five clamp to five stars and negative scores to none.
            Assert.Equal("★★☆☆☆", new YorumModel { Puan = 2.5 }.PuanStars);
            Assert.Equal("★★★★☆", new YorumModel { Puan = 3.5 }.PuanStars);
            Assert.Equal("★★★★★", new YorumModel { Puan = 9 }.PuanStars);
            Assert.Equal("☆☆☆☆☆", new YorumModel { Puan = -1 }.PuanStars);
        }

        [Theory]
        [InlineData("4.5", 4.5)]
        [InlineData("\"4.5\"", 4.5)]
        [InlineData("\"4,5\"", 45)]
        [InlineData("\"yok\"", 0)]
        [InlineData("true", 0)]
        [InlineData("null", 0)]
        public void DoubleJsonConverter_sayi_metin_ve_digerleri(string puan, double beklenen)
        {
            // The $$ raw string keeps single braces as literal JSON, and {{puan}} puts the test
            // token in unquoted.
            Assert.Equal(beklenen, JsonSerializer.Deserialize<YorumModel>($$"""{"puan":{{puan}}}""")!.Puan);
        }
    }
}
