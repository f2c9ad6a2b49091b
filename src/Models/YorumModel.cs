/*
 * Reads review JSON in which one value may arrive under several keys. Write-only alias setters
 * route each key into a single JSON-ignored property, so when two aliases are both present, the
 * one read last wins. The rating goes through DoubleJsonConverter, so it can come as a number or a
 * string. PuanStars turns that rating into a five-star string for display.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dalvozo.Models
{
    public class YorumModel
    {
        [JsonPropertyName("id")]
        public int Id { get; set; }

        // Esnek puan parser: int/double/string
        [JsonPropertyName("puan")]
        [JsonConverter(typeof(DoubleJsonConverter))]
        public double Puan { get; set; }

        // Farklı alan adları için tüm varyant alanları yakalama (UI'da kullanılır)
        [JsonIgnore]
        public string YorumcuAd { get; set; } = string.Empty;
        [JsonPropertyName("yorumcu_ad")] public string YorumcuAd_FromApi1 { set => YorumcuAd = value ?? string.Empty; }
        [JsonPropertyName("yorumcuAd")]  public string YorumcuAd_FromApi2 { set => YorumcuAd = value ?? string.Empty; }
        /// <summary>
        /// "ad" is put in front of the current name and "soyad" is added after it, so
        /// {"ad":"Ali","soyad":"Kaya"} gives "Ali Kaya" in either key order. Blank values leave the
        /// name as it is, and a later yorumcu_ad or yorumcuAd replaces the whole name.
        /// </summary>
        [JsonPropertyName("ad")]         public string Ad_FromApi         { set { YorumcuAd = string.IsNullOrWhiteSpace(value) ? YorumcuAd : (value + " " + YorumcuAd).Trim(); } }
        [JsonPropertyName("soyad")]      public string Soyad_FromApi      { set { YorumcuAd = string.IsNullOrWhiteSpace(value) ? YorumcuAd : (YorumcuAd + " " + value).Trim(); } }

        [JsonIgnore]
        public string Icerik { get; set; } = string.Empty;
        [JsonPropertyName("yorum")]      public string Icerik_FromApi1    { set => Icerik = value ?? string.Empty; }
        [JsonPropertyName("YorumMetni")] public string Icerik_FromApi2    { set => Icerik = value ?? string.Empty; }

        [JsonIgnore]
        public string CreatedAt { get; set; } = string.Empty;
        [JsonPropertyName("created_at")] public string CreatedAt_FromApi1 { set => CreatedAt = value ?? string.Empty; }
        [JsonPropertyName("tarih")]      public string CreatedAt_FromApi2 { set => CreatedAt = value ?? string.Empty; }

        // Usta varyantları
        [JsonIgnore]
        public string UstaAd { get; set; } = string.Empty;
        [JsonPropertyName("UstaAd")]     public string UstaAd_FromApi1    { set => UstaAd = value ?? string.Empty; }
        [JsonPropertyName("usta")]       public string UstaAd_FromApi2    { set => UstaAd = value ?? string.Empty; }

        // Kategori varyantları
        [JsonIgnore]
        public string Kategori { get; set; } = string.Empty;
        [JsonPropertyName("KategoriAdi")] public string Kategori_FromApi1 { set => Kategori = value ?? string.Empty; }
        [JsonPropertyName("kategori")]    public string Kategori_FromApi2 { set => Kategori = value ?? string.Empty; }

        // İç içe gelen yorumlar dizisi
        [JsonPropertyName("Yorumlar")]
        public List<YorumModel> Yorumlar { get; set; } = new();

        // Yardımcı: yıldız gösterimi (0-5)
        public string PuanStars
        {
            get
            {
                // Math.Round rounds halves to the nearest even number, so 2.5 gives two stars and
                // 3.5 gives four. The clamp keeps the count between 0 and 5, so a rating of 7
                // gives five stars and a negative rating gives none, and 5 - n is never negative.
                int n = (int)Math.Round(Puan);
                n = Math.Clamp(n, 0, 5);
                return new string('★', n) + new string('☆', 5 - n);
            }
        }
    }
}

namespace Dalvozo.Models
{
    public class DoubleJsonConverter : JsonConverter<double>
    {
        public override double Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // A numeric string such as "4.5" is read with the invariant culture and gives 4.5. Any
            // other token (null, a boolean, text that does not parse, or a number that does not
            // fit a double) gives 0 instead of throwing.
            if (reader.TokenType == JsonTokenType.Number && reader.TryGetDouble(out var d)) return d;
            if (reader.TokenType == JsonTokenType.String && double.TryParse(reader.GetString(), NumberStyles.Any, CultureInfo.InvariantCulture, out var d2)) return d2;
            return 0d;
        }
        /// <summary>
        /// Writing always puts out a JSON number, so a string rating read from the API is saved
        /// back as a number.
        /// </summary>
        public override void Write(Utf8JsonWriter writer, double value, JsonSerializerOptions options) => writer.WriteNumberValue(value);
    }
}
