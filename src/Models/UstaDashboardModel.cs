namespace Dalvozo.Models
{
    // Kategori listesindeki usta: ad, kategori adları ve yorumların ortalama puanı
    public class UstaDashboardModel
    {
        public int Id { get; set; }
        public string Ad { get; set; } = string.Empty;
        public string Soyad { get; set; } = string.Empty;
        public List<string> Kategoriler { get; set; } = new();
        public double OrtPuan { get; set; }
    }
}
