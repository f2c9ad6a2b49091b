namespace Dalvozo
{
    // Sunucunun temel adresi tek yerden okunur: DALVOZO_API ortam değişkeni varsa o, yoksa bilinen adres
    public static class Sunucu
    {
        public static string Adres(string varsayilan)
        {
            string ayar = Environment.GetEnvironmentVariable("DALVOZO_API");
            return string.IsNullOrWhiteSpace(ayar) ? varsayilan : ayar.TrimEnd('/');
        }
    }
}
