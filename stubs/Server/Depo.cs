// Dalvozo sunucusu yerine geçen küçük sunucunun deposu: çalışma boyunca bellekte tutulur,
// başlangıçta yanındaki veri.json dosyasından doldurulur.
using System.Text.Json;

namespace Dalvozo.Stubs.Server
{
    public class Kategori
    {
        public int Id { get; set; }
        public string Ad { get; set; } = "";
    }

    public class Usta
    {
        public int Id { get; set; }
        public string Ad { get; set; } = "";
        public string Soyad { get; set; } = "";
        public string Tc { get; set; } = "";
        public string Telefon { get; set; } = "";
        public List<int> Kategoriler { get; set; } = new();
        public List<string> Resimler { get; set; } = new();
    }

    public class Fiyat
    {
        public string Aciklama { get; set; } = "";
        [System.Text.Json.Serialization.JsonPropertyName("fiyat")]
        public string Tutar { get; set; } = "";
    }

    public class Hizmet
    {
        public int Id { get; set; }
        public string Name { get; set; } = "";
        public string Image { get; set; } = "";
        public string Title { get; set; } = "";
        public string Description { get; set; } = "";
        public string Purpose { get; set; } = "";
        public string WhyDalvozo { get; set; } = "";
        public List<string> Advantages { get; set; } = new();
        public Dictionary<string, string> Faq { get; set; } = new();
        public List<Fiyat> Prices { get; set; } = new();
    }

    public class Yorum
    {
        public int Id { get; set; }
        public int UstaId { get; set; }
        public string YorumcuAd { get; set; } = "";
        public int Puan { get; set; }
        public string Metin { get; set; } = "";
        public string CreatedAt { get; set; } = "";
    }

    public class Talep
    {
        public int Id { get; set; }
        public string Musteri { get; set; } = "";
        public string Telefon { get; set; } = "";
        public string Kategori { get; set; } = "";
        public string Adres { get; set; } = "";
        public string Aciklama { get; set; } = "";
        public string Tarih { get; set; } = "";
        public List<int> Ustalar { get; set; } = new();
    }

    public class Yonetici
    {
        public int Id { get; set; }
        public string Username { get; set; } = "";
        public string Password { get; set; } = "";
        public string Adsoyad { get; set; } = "";
    }

    public class Basvuru
    {
        public string KimlikDosya { get; set; } = "";
        public string AdliSicilDosya { get; set; } = "";
        public string ProfilFoto { get; set; } = "";
        public string ElektronikImza { get; set; } = "";
        public string BasvuruFormu { get; set; } = "";
        public string Tarih { get; set; } = "";
    }

    public class Depo
    {
        public static readonly JsonSerializerOptions Json = new() { PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower };

        public List<Kategori> Kategoriler { get; set; } = new();
        public List<Usta> Ustalar { get; set; } = new();
        public List<Hizmet> Hizmetler { get; set; } = new();
        public List<Yorum> Yorumlar { get; set; } = new();
        public Yonetici Yonetici { get; set; } = new();
        public List<Basvuru> Basvurular { get; set; } = new();

        // Çalışma sırasında eklenenler
        public List<Talep> Talepler { get; } = new();
        public List<Dictionary<string, string>> DestekMesajlari { get; } = new();
        public Dictionary<string, string> Cihazlar { get; } = new();
        public HashSet<string> Tokenlar { get; } = new();

        public static Depo Yukle(string yol)
        {
            var depo = JsonSerializer.Deserialize<Depo>(File.ReadAllText(yol), Json)!;
            for (int i = 0; i < depo.Yorumlar.Count; i++)
                depo.Yorumlar[i].Id = i + 1;
            return depo;
        }

        public string KategoriAdi(int id) => Kategoriler.FirstOrDefault(k => k.Id == id)?.Ad ?? "";

        public double OrtalamaPuan(int ustaId)
        {
            var puanlar = Yorumlar.Where(y => y.UstaId == ustaId).Select(y => y.Puan).ToList();
            return puanlar.Count == 0 ? 0 : Math.Round(puanlar.Average(), 2);
        }
    }
}
