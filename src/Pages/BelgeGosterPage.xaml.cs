/*
 * Shows a document given by URL, picking how by its lower-cased extension: PDFs and unknown types
 * are downloaded to the app cache and handed to the system opener, and images load straight from
 * the URL. If a download fails, the page falls back to its WebView instead. The last downloaded
 * path is kept in cachedFilePath so that the open, share and download buttons can reuse or replace
 * it. Every way off the page, whether back button, close button or a failed load, goes through
 * CloseAndPopAsync.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
// ReadOnlyFile için gerekli
using Microsoft.Maui.ApplicationModel; // OpenFileRequest
using Microsoft.Maui.ApplicationModel.DataTransfer; // ShareFileRequest
using System.Net.Http;

namespace Dalvozo.Pages
{
    public partial class BelgeGosterPage : ContentPage
    {
        readonly string sourceUrl;
        /// <summary>
        /// Null until a download succeeds; reset at each ShowDocumentAsync run and overwritten by
        /// each later successful download.
        /// </summary>
        string cachedFilePath;

        public BelgeGosterPage(string url)
        {
            InitializeComponent();
            // A null URL becomes empty, which ShowDocumentAsync rejects with an alert and closes
            // the page.
            sourceUrl = url ?? string.Empty;
            TitleLabel.Text = Path.GetFileName(sourceUrl);
            InfoLabel.Text = sourceUrl;

            // Started without awaiting, so the constructor returns before loading ends; errors are
            // handled inside ShowDocumentAsync itself.
            _ = ShowDocumentAsync(sourceUrl);
        }

        protected override bool OnBackButtonPressed()
        {
            _ = CloseAndPopAsync();
            // Returning true stops the platform's default back action, so leaving the page only
            // happens through CloseAndPopAsync's ordered fallbacks.
            return true;
        }

        async Task ShowDocumentAsync(string url)
        {
            try
            {
                Loader.IsRunning = true;
                Loader.IsVisible = true;
                DocWebView.IsVisible = false;
                DocImage.IsVisible = false;
                cachedFilePath = null;

                if (string.IsNullOrWhiteSpace(url))
                {
                    await DisplayAlert("Hata", "Dosya yolu boş.", "Tamam");
                    await CloseAndPopAsync();
                    return;
                }

                // The extension is taken from the whole URL string, so "Rapor.PDF" gives ".pdf",
                // but a query after the name becomes part of the extension and sends the URL to
                // the generic branch.
                var ext = Path.GetExtension(url).ToLowerInvariant();

                if (ext == ".pdf")
                {
                    // PDF: indir -> sistem uygulamasında aç, başarısız olursa Google viewer fallback
                    InfoLabel.Text = "PDF indiriliyor...";
                    var local = await DownloadToTempAsync(url);
                    if (!string.IsNullOrEmpty(local))
                    {
                        cachedFilePath = local;
                        InfoLabel.Text = $"Geçici dosya: {Path.GetFileName(local)}";
                        try
                        {
                            // MAUI Essentials Launcher API: OpenFileRequest
                            await Launcher.OpenAsync(new OpenFileRequest
                            {
                                File = new ReadOnlyFile(local),
                                Title = Path.GetFileName(local)
                            });

                            Loader.IsRunning = false;
                            Loader.IsVisible = false;
                            // The finally block also hides the loader, so these early returns
                            // still pass through it.
                            return;
                        }
                        catch (Exception)
                        {
                            // Opening failed after a good download, so the embedded online viewer
                            // is pointed at the original URL, escaped as one query value.
                            var googleUrl = $"https://docs.google.com/gview?embedded=true&url={Uri.EscapeDataString(url)}";
                            DocWebView.Source = googleUrl;
                            DocWebView.IsVisible = true;
                            return;
                        }
                    }
                    else
                    {
                        // The download failed, so the PDF is shown through the online viewer
                        // instead.
                        var googleUrl = $"https://docs.google.com/gview?embedded=true&url={Uri.EscapeDataString(url)}";
                        DocWebView.Source = googleUrl;
                        DocWebView.IsVisible = true;
                        return;
                    }
                }

                // Images skip downloading; a URL that is not absolute makes new Uri throw, which
                // lands in the outer catch: alert, then close.
                if (ext == ".jpg" || ext == ".jpeg" || ext == ".png" || ext == ".gif" || ext == ".webp")
                {
                    // Görüntü
                    DocImage.Source = ImageSource.FromUri(new Uri(url));
                    DocImage.IsVisible = true;
                    Loader.IsRunning = false;
                    Loader.IsVisible = false;
                    return;
                }

                // Diğer dosyalar: indir ve sistemde aç
                var local2 = await DownloadToTempAsync(url);
                if (!string.IsNullOrEmpty(local2))
                {
                    cachedFilePath = local2;
                    try
                    {
                        await Launcher.OpenAsync(new OpenFileRequest
                        {
                            File = new ReadOnlyFile(local2),
                            Title = Path.GetFileName(local2)
                        });
                        Loader.IsRunning = false;
                        Loader.IsVisible = false;
                        return;
                    }
                    catch (Exception ex)
                    {
                        // Unlike the PDF branch, a failure to launch here has no viewer fallback,
                        // so the page closes.
                        await DisplayAlert("Hata", $"Dosya açılmadı: {ex.Message}", "Tamam");
                        await CloseAndPopAsync();
                        return;
                    }
                }
                else
                {
                    // indirilemediyse viewer'a gönder
                    DocWebView.Source = url;
                    DocWebView.IsVisible = true;
                    return;
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", $"Belge açılamadı: {ex.Message}", "Tamam");
                await CloseAndPopAsync();
            }
            finally
            {
                Loader.IsRunning = false;
                Loader.IsVisible = false;
            }
        }

        /// <summary>
        /// Returns the saved path, or an empty string on any failure, never throwing, so callers
        /// only test for empty. Each call creates a new GUID-named file in the cache directory, for
        /// example "&lt;guid&gt;.pdf", so repeated calls never overwrite each other.
        /// </summary>
        async Task<string> DownloadToTempAsync(string url)
        {
            try
            {
                using var http = new HttpClient();
                var data = await http.GetByteArrayAsync(url);
                var path = Path.Combine(FileSystem.CacheDirectory, Guid.NewGuid().ToString() + Path.GetExtension(url));
                File.WriteAllBytes(path, data);
                return path;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        async void DocWebView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            // The loader is hidden whatever the outcome; an alert is shown only when navigation
            // did not succeed.
            Loader.IsRunning = false;
            Loader.IsVisible = false;
            if (e.Result != WebNavigationResult.Success)
            {
                await DisplayAlert("Hata", "Belge görüntülenemedi.", "Tamam");
            }
        }

        async void CloseClicked(object sender, EventArgs e)
        {
            await CloseAndPopAsync();
        }

        /// <summary>
        /// Tries Shell's relative "..", then a pop when this page sits above another page on the
        /// navigation stack, then a modal pop. Any exception is swallowed, so callers can await it
        /// without their own handling.
        /// </summary>
        async Task CloseAndPopAsync()
        {
            try
            {
                // Shell varsa önce Shell ile geri dön
                if (Shell.Current != null)
                {
                    try
                    {
                        await Shell.Current.GoToAsync("..");
                        return;
                    }
                    catch
                    {
                        // GoToAsync başarısız olursa fallback'a gidiyoruz
                    }
                }

                // NavigationStack içinde bu sayfa varsa -> pop
                if (Navigation?.NavigationStack != null && Navigation.NavigationStack.Count > 1)
                {
                    await Navigation.PopAsync();
                    return;
                }

                // Modal stack varsa -> modal kapat
                if (Navigation?.ModalStack != null && Navigation.ModalStack.Count > 0)
                {
                    await Navigation.PopModalAsync();
                    return;
                }
            }
            catch (Exception)
            {
                // Sessiz kalalım — back işlemi hata verirse uygulamayı çökertmeyelim
            }
        }

        async void OnOpenExternallyClicked(object sender, EventArgs e)
        {
            try
            {
                // The cached file is reused only if it still exists on disk; otherwise a fresh
                // download is made and becomes the new cache.
                if (!string.IsNullOrEmpty(cachedFilePath) && File.Exists(cachedFilePath))
                {
                    await Launcher.OpenAsync(new OpenFileRequest
                    {
                        File = new ReadOnlyFile(cachedFilePath),
                        Title = Path.GetFileName(cachedFilePath)
                    });
                    return;
                }

                var local = await DownloadToTempAsync(sourceUrl);
                if (!string.IsNullOrEmpty(local))
                {
                    cachedFilePath = local;
                    await Launcher.OpenAsync(new OpenFileRequest
                    {
                        File = new ReadOnlyFile(local),
                        Title = Path.GetFileName(local)
                    });
                }
                else
                {
                    await DisplayAlert("Hata", "Dosya indirilemedi.", "Tamam");
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", ex.Message, "Tamam");
            }
        }

        async void OnShareClicked(object sender, EventArgs e)
        {
            try
            {
                // Works on a local copy of the path, so the field is only updated after a new
                // download succeeds.
                var path = cachedFilePath;
                if (string.IsNullOrEmpty(path) || !File.Exists(path))
                {
                    path = await DownloadToTempAsync(sourceUrl);
                    if (string.IsNullOrEmpty(path))
                    {
                        await DisplayAlert("Hata", "Dosya indirilemedi.", "Tamam");
                        return;
                    }
                    cachedFilePath = path;
                }

                var fileReq = new ShareFileRequest
                {
                    Title = "Belge paylaş",
                    File = new ShareFile(path)
                };
                // Sharing needs a local file, so a URL that cannot be downloaded cannot be shared.
                await Share.RequestAsync(fileReq);
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", $"Paylaşılamadı: {ex.Message}", "Tamam");
            }
        }

        async void OnDownloadClicked(object sender, EventArgs e)
        {
            try
            {
                // Always downloads again, even when a cached file exists, and then points
                // cachedFilePath at the new copy.
                var local = await DownloadToTempAsync(sourceUrl);
                if (!string.IsNullOrEmpty(local))
                {
                    await DisplayAlert("İndirildi", $"Geçici dosya: {local}", "Tamam");
                    cachedFilePath = local;
                }
                else
                {
                    await DisplayAlert("Hata", "İndirme başarısız.", "Tamam");
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", ex.Message, "Tamam");
            }
        }
    }
}
