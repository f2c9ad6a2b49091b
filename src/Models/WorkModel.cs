using System;
using System.Text.Json.Serialization;

namespace Dalvozo.Models
{
    public class WorkModel
    {
        // Flutter ile uyum için raw path alanı (API’den gelebilir)
        private string _resimYolu = string.Empty;

        [JsonPropertyName("resim_yolu")]
        public string ResimYolu
        {
            get => _resimYolu;
            set => _resimYolu = value ?? string.Empty;
        }

        // Bazı servislerde farklı key isimleri kullanılıyorsa otomatik yakala:
        [JsonPropertyName("resim")]     public string ResimAlias { set { if (string.IsNullOrWhiteSpace(_resimYolu)) _resimYolu = value ?? string.Empty; } }
        /// <summary>
        /// Aliases fill the path only while it is still blank, so the first non-blank alias wins.
        /// "resim_yolu" overwrites them in any order.
        /// </summary>
        [JsonPropertyName("image")]     public string ImageAlias { set { if (string.IsNullOrWhiteSpace(_resimYolu)) _resimYolu = value ?? string.Empty; } }
        [JsonPropertyName("url")]       public string UrlAlias   { set { if (string.IsNullOrWhiteSpace(_resimYolu)) _resimYolu = value ?? string.Empty; } }
        [JsonPropertyName("resim_url")] public string ResimUrlAlias { set { if (string.IsNullOrWhiteSpace(_resimYolu)) _resimYolu = value ?? string.Empty; } }

        // API'den gelebilecek tarih alanları
        [JsonPropertyName("created_at")]
        public string CreatedAtJson { set { _createdAt = value ?? string.Empty; } }

        /// <summary>
        /// Both date keys overwrite unconditionally, so whichever appears later in the JSON wins.
        /// </summary>
        [JsonPropertyName("tarih")]
        public string CreatedAtJsonAlias { set { _createdAt = value ?? string.Empty; } }

        // Kullanıcının deneyim paylaşım tarihi (ör: "2025-08-15")
        private string _createdAt = string.Empty;

        public string CreatedAt
        {
            get => _createdAt;
            set => _createdAt = value ?? string.Empty;
        }

        // Dosyalar (API’den gelen değerler) - boş olsa bile JSON'da göster
        [JsonPropertyName("kimlik_dosya")]
        public string KimlikDosya { get; set; } = string.Empty;

        [JsonPropertyName("adli_sicil_dosya")]
        public string AdliSicilDosya { get; set; } = string.Empty;

        [JsonPropertyName("profil_foto")]
        public string ProfilFoto { get; set; } = string.Empty;

        [JsonPropertyName("elektronik_imza")]
        public string ElektronikImza { get; set; } = string.Empty;

        [JsonPropertyName("basvuru_formu")]
        public string BasvuruFormu { get; set; } = string.Empty;

        // UI’da direk kullanacağımız tam URL
        // Flutter ile uyum için normalleştirilmiş URL üretimi
        public string ImageUrl
        {
            get
            {
                // An empty path falls back to a bundled local image, not a web address.
                if (string.IsNullOrWhiteSpace(_resimYolu))
                    return "dotnet_bot.png";

                // Baştaki eğik çizgi atılır; yoksa adreste çift eğik çizgi olur ve uploads/uploads düzelmez.
                string cleanPath = _resimYolu.TrimStart('/');

                // Absolute addresses keep only their path and are rehosted on the server's base address,
                // dropping host and query. A value starting with "http" that is not a valid
                // absolute URI makes the Uri constructor throw.
                if (_resimYolu.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                {
                    var uri = new Uri(_resimYolu);
                    cleanPath = uri.AbsolutePath.TrimStart('/');
                }

                if (cleanPath.StartsWith("uploads/uploads", StringComparison.OrdinalIgnoreCase))
                {
                    cleanPath = cleanPath.Replace("uploads/uploads", "uploads");
                }

                return $"{Sunucu.Adres("https://dalvozo.example")}/{cleanPath}";
            }
            // The setter stores the raw value and the getter rebuilds it, so reading back does not
            // return what was assigned.
            set => _resimYolu = value ?? string.Empty;
        }

        /// <summary>
        /// AbsolutePath keeps its leading slash, which NormalizePath strips. Unlike ImageUrl, an
        /// empty path yields "" here.
        /// </summary>
        [JsonIgnore]
        public string RawPath
        {
            get
            {
                string cleanPath = _resimYolu;

                if (_resimYolu.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                {
                    var uri = new Uri(_resimYolu);
                    cleanPath = uri.AbsolutePath;
                }

                return NormalizePath(cleanPath);
            }
            set => _resimYolu = value ?? string.Empty;
        }

        // Kimlik, Sicil, Profil, Imza ve Basvuru URL’leri
        public string KimlikUrl => BuildFullUrl(KimlikDosya);
        public string SicilUrl => BuildFullUrl(AdliSicilDosya);
        public string ProfilUrl => BuildFullUrl(ProfilFoto);
        public string ImzaUrl => BuildFullUrl(ElektronikImza);
        public string BasvuruUrl => BuildFullUrl(BasvuruFormu);
        
        /// <summary>
        /// Returns a relative path with no leading slash and no encoding. Example:
        /// "/uploads/uploads/k.pdf" gives "uploads/k.pdf". Blank input gives "".
        /// </summary>
        public static string NormalizePath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                return "";

            string cleanPath = path.TrimStart('/');

            if (cleanPath.StartsWith("uploads/uploads", StringComparison.OrdinalIgnoreCase))
            {
                cleanPath = cleanPath.Replace("uploads/uploads", "uploads");
            }
            return cleanPath;
        }
        
        /// <summary>
        /// Unlike ImageUrl, an absolute address is returned unchanged rather than rehosted, and an
        /// empty path gives "" instead of a placeholder.
        /// </summary>
        private static string BuildFullUrl(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                return "";

            // Eğer zaten absolute URL ise direkt geri dön
            if (Uri.IsWellFormedUriString(path, UriKind.Absolute))
                return path;

            // Normalize edilmiş path ile URL oluştur
            string clean = NormalizePath(path);
            return $"{Sunucu.Adres("https://dalvozo.example")}/{clean}";
        }
    }
}
