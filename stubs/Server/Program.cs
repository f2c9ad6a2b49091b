// Dalvozo sunucusu yerine geçen küçük sunucu (ASP.NET Core minimal API). Uygulamanın çağırdığı
// /api/*.php uçlarını kendi deposundan hesaplayarak cevaplar ve /uploads/ altındaki dosyaları
// sunar. Adresi --urls ile verilir (ör. http://127.0.0.1:5080).
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Unicode;
using Microsoft.Extensions.FileProviders;

namespace Dalvozo.Stubs.Server
{
    public static class Program
    {
        public static void Main(string[] args) => Olustur(args).Run();

        // Sunucuyu kurar; Program ve testler aynı yoldan başlatır
        public static WebApplication Olustur(string[] args)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.ClearProviders();
            builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.Encoder = JavaScriptEncoder.Create(UnicodeRanges.All));
            var depo = Depo.Yukle(Path.Combine(AppContext.BaseDirectory, "veri.json"));
            builder.Services.AddSingleton(depo);
            var app = builder.Build();

            app.UseStaticFiles(new StaticFileOptions
            {
                FileProvider = new PhysicalFileProvider(Path.Combine(AppContext.BaseDirectory, "uploads")),
                RequestPath = "/uploads"
            });

            var api = app.MapGroup("/api");

            api.MapGet("/kategoriler.php", () => Kilitli(depo, () => depo.Kategoriler.Select(k => new { id = k.Id, ad = k.Ad }).ToList()));

            api.MapGet("/ustalar.php", (int kategori_id) => Kilitli(depo, () => depo.Ustalar
                .Where(u => u.Kategoriler.Contains(kategori_id))
                .Select(u => new { id = u.Id, ad = u.Ad, soyad = u.Soyad, kategoriler = u.Kategoriler.Select(depo.KategoriAdi).ToList(), ortPuan = depo.OrtalamaPuan(u.Id) })
                .ToList()));

            api.MapGet("/services.php", () => Kilitli(depo, () => depo.Hizmetler.Select(h => new { id = h.Id, name = h.Name, image = h.Image }).ToList()));

            api.MapGet("/service_detail.php", (int id) => Kilitli(depo, () =>
            {
                var h = depo.Hizmetler.FirstOrDefault(x => x.Id == id);
                return h == null
                    ? Results.Text("null", "application/json")
                    : Results.Json(new { title = h.Title, description = h.Description, image = h.Image, purpose = h.Purpose, whyDalvozo = h.WhyDalvozo, advantages = h.Advantages, faq = h.Faq, prices = h.Prices });
            }));

            api.MapGet("/comments.php", () => Kilitli(depo, () => depo.Yorumlar
                .OrderByDescending(y => y.CreatedAt).ThenByDescending(y => y.Id)
                .Select(y =>
                {
                    var usta = depo.Ustalar.First(u => u.Id == y.UstaId);
                    return new { id = y.Id, yorumcu_ad = y.YorumcuAd, puan = y.Puan, yorum = y.Metin, created_at = y.CreatedAt, usta = $"{usta.Ad} {usta.Soyad}", kategori = depo.KategoriAdi(usta.Kategoriler.FirstOrDefault()) };
                })
                .ToList()));

            api.MapGet("/stats.php", () => Kilitli(depo, () => new
            {
                success = true,
                totalUsta = depo.Ustalar.Count,
                totalService = depo.Hizmetler.Count,
                totalComment = depo.Yorumlar.Count,
                visitorCount = depo.Cihazlar.Count,
                activeUsersMobile = depo.Cihazlar.Values.Count(a => a == "login"),
                satisfactionRate = depo.Yorumlar.Count == 0 ? 0 : (int)Math.Round(100.0 * depo.Yorumlar.Count(y => y.Puan >= 4) / depo.Yorumlar.Count),
                requestsCount = depo.Talepler.Count
            }));

            api.MapPost("/register_mobile_user.php", async (HttpRequest istek) =>
            {
                var form = await istek.ReadFormAsync();
                string cihaz = form["device_id"].ToString(), eylem = form["action"].ToString();
                if (cihaz == "" || (eylem != "login" && eylem != "logout"))
                    return Cevap(false, "device_id ve action (login/logout) gerekli.");
                lock (depo)
                    depo.Cihazlar[cihaz] = eylem;
                return Cevap(true, "Kaydedildi.");
            });

            api.MapPost("/talep_olustur.php", async (HttpRequest istek) =>
            {
                var form = await istek.ReadFormAsync();
                string ad = form["ad"].ToString().Trim(), telefon = form["telefon"].ToString().Trim();
                if (ad == "" || telefon == "")
                    return Cevap(false, "Ad ve telefon zorunludur.");
                lock (depo)
                {
                    string kategori = form["kategori"].ToString();
                    int kategoriId = depo.Kategoriler.FirstOrDefault(k => k.Ad == kategori)?.Id ?? 0;
                    var talep = new Talep
                    {
                        Id = depo.Talepler.Count + 1,
                        Musteri = $"{ad} {form["soyad"]}".Trim(),
                        Telefon = telefon,
                        Kategori = kategori,
                        Adres = form["adres"].ToString(),
                        Aciklama = form["aciklama"].ToString(),
                        Tarih = DateTime.Now.ToString("yyyy-MM-dd HH:mm"),
                        Ustalar = depo.Ustalar.Where(u => u.Kategoriler.Contains(kategoriId)).Select(u => u.Id).ToList()
                    };
                    depo.Talepler.Add(talep);
                    return Results.Json(new { success = true, message = "Talebiniz alındı.", id = talep.Id });
                }
            });

            api.MapPost("/send_support.php", async (HttpRequest istek) =>
            {
                var form = await istek.ReadFormAsync();
                if (string.IsNullOrWhiteSpace(form["mesaj"]))
                    return Cevap(false, "Mesaj boş olamaz.");
                lock (depo)
                    depo.DestekMesajlari.Add(form.ToDictionary(f => f.Key, f => f.Value.ToString()));
                return Cevap(true, "Mesajınız alındı, en kısa sürede dönüş yapacağız.");
            });

            api.MapPost("/usta_login.php", async (HttpRequest istek) =>
            {
                var giris = await JsonSerializer.DeserializeAsync<Dictionary<string, string>>(istek.Body) ?? new();
                lock (depo)
                {
                    var usta = depo.Ustalar.FirstOrDefault(u => u.Tc == giris.GetValueOrDefault("tc") && u.Telefon == giris.GetValueOrDefault("telefon"));
                    return usta == null
                        ? Cevap(false, "TC veya telefon hatalı.")
                        : Results.Json(new { success = true, message = $"Hoş geldiniz, {usta.Ad} {usta.Soyad}", ustaId = usta.Id, ad = usta.Ad, soyad = usta.Soyad });
                }
            });

            api.MapGet("/usta_profile.php", (int usta_id) => Kilitli(depo, () =>
                depo.Ustalar.FirstOrDefault(u => u.Id == usta_id) is { } usta
                    ? Results.Json(new { success = true, resimler = Resimler(usta), yorumlar = Yorumlar(depo, usta) })
                    : Cevap(false, "Usta bulunamadı.")));

            api.MapPost("/usta_yorum_post.php", async (HttpRequest istek) =>
            {
                var form = await istek.ReadFormAsync();
                int.TryParse(form["usta_id"], out int ustaId);
                int.TryParse(form["puan"], out int puan);
                string metin = form["yorum"].ToString().Trim();
                lock (depo)
                {
                    if (!depo.Ustalar.Any(u => u.Id == ustaId))
                        return Cevap(false, "Usta bulunamadı.");
                    if (metin == "")
                        return Cevap(false, "Yorum boş olamaz.");
                    if (puan < 1 || puan > 5)
                        return Cevap(false, "Puan 1 ile 5 arasında olmalı.");
                    depo.Yorumlar.Add(new Yorum
                    {
                        Id = depo.Yorumlar.Count + 1,
                        UstaId = ustaId,
                        YorumcuAd = form["yorumcu_ad"].ToString().Trim(),
                        Puan = puan,
                        Metin = metin,
                        CreatedAt = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                    });
                }
                return Cevap(true, "Yorumunuz kaydedildi.");
            });

            api.MapPost("/admin_login.php", async (HttpRequest istek) =>
            {
                var form = await istek.ReadFormAsync();
                lock (depo)
                {
                    var y = depo.Yonetici;
                    if (form["username"] != y.Username || form["password"] != y.Password)
                        return Cevap(false, "Kullanıcı adı veya şifre hatalı.");
                    string token = Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(24));
                    depo.Tokenlar.Add(token);
                    return Results.Json(new { success = true, message = "Giriş başarılı.", adsoyad = y.Adsoyad, token, admin_id = y.Id });
                }
            });

            api.MapPost("/admin_logout.php", (HttpRequest istek) =>
            {
                lock (depo)
                    depo.Tokenlar.Remove(Token(istek));
                return Cevap(true, "Çıkış yapıldı.");
            });

            api.MapPost("/usta_register.php", async (HttpRequest istek) =>
            {
                var form = await istek.ReadFormAsync();
                string[] alanlar = { "ad", "soyad", "tc", "telefon" };
                int.TryParse(form["kategori_id"], out int kategoriId);
                lock (depo)
                {
                    if (alanlar.Any(a => string.IsNullOrWhiteSpace(form[a])) || !depo.Kategoriler.Any(k => k.Id == kategoriId))
                        return Cevap(false, "Ad, soyad, TC, telefon ve kategori gerekli.");
                    if (depo.Ustalar.Any(u => u.Tc == form["tc"].ToString().Trim()))
                        return Cevap(false, "Bu TC ile kayıtlı bir usta var.");
                    var usta = new Usta
                    {
                        Id = depo.Ustalar.Max(u => u.Id) + 1,
                        Ad = form["ad"].ToString().Trim(),
                        Soyad = form["soyad"].ToString().Trim(),
                        Tc = form["tc"].ToString().Trim(),
                        Telefon = form["telefon"].ToString().Trim(),
                        Kategoriler = new() { kategoriId }
                    };
                    depo.Ustalar.Add(usta);
                    return Results.Json(new { success = true, ustaId = usta.Id, message = "Başvurunuz alındı." });
                }
            });

            api.MapGet("/usta_dashboard.php", (int usta_id) => Kilitli(depo, () =>
                depo.Ustalar.FirstOrDefault(u => u.Id == usta_id) is { } usta
                    ? Results.Json(new
                    {
                        success = true,
                        message = "",
                        resimler = Resimler(usta),
                        yorumlar = Yorumlar(depo, usta),
                        talepler = depo.Talepler.Where(t => t.Ustalar.Contains(usta.Id))
                            .Select(t => new { id = t.Id, title = t.Aciklama == "" ? t.Kategori : $"{t.Kategori}: {t.Aciklama}", musteri = t.Musteri, tarih = t.Tarih, durum = "Yeni" })
                    })
                    : Cevap(false, "Usta bulunamadı.")));

            api.MapGet("/admin_basvurular.php", (HttpRequest istek) => Kilitli(depo, () =>
                depo.Tokenlar.Contains(Token(istek))
                    ? Results.Json(new { success = true, data = depo.Basvurular }, Depo.Json)
                    : Cevap(false, "Oturum geçersiz, tekrar giriş yapın.")));

            return app;
        }

        private static T Kilitli<T>(Depo depo, Func<T> is_)
        {
            lock (depo)
                return is_();
        }

        private static IResult Cevap(bool basarili, string mesaj) => Results.Json(new { success = basarili, message = mesaj });

        private static string Token(HttpRequest istek)
        {
            string baslik = istek.Headers.Authorization.ToString();
            return baslik.StartsWith("Bearer ") ? baslik["Bearer ".Length..].Trim() : "";
        }

        private static object Resimler(Usta usta) => usta.Resimler.Select(r => new { url = r }).ToList();

        private static object Yorumlar(Depo depo, Usta usta) => depo.Yorumlar.Where(y => y.UstaId == usta.Id)
            .OrderByDescending(y => y.CreatedAt)
            .Select(y => new { id = y.Id, yorumcu_ad = y.YorumcuAd, puan = y.Puan, yorum = y.Metin, created_at = y.CreatedAt })
            .ToList();
    }
}
