// Cihaz yerine geçen parça: telefonun Preferences, SecureStorage, Launcher, Share ve FileSystem
// hizmetleri. Ayarlar bellekte tutulur, dosyalar geçici klasöre yazılır; açılan ve paylaşılan
// şeyler cihazın ekranına yazılır.
using System.Collections.Concurrent;
using System.Reflection;
using Microsoft.Maui.ApplicationModel.DataTransfer;

namespace Dalvozo.Stubs.Device
{
    /// <summary>
    /// Values live only in memory and vanish with the process, unlike platform Preferences; a
    /// stored value of another type makes Get return the default.
    /// </summary>
    public class BellekTercihler : IPreferences
    {
        private readonly ConcurrentDictionary<string, object?> _degerler = new();

        private static string Anahtar(string key, string? sharedName) => $"{sharedName}/{key}";

        public bool ContainsKey(string key, string? sharedName = null) => _degerler.ContainsKey(Anahtar(key, sharedName));

        public void Remove(string key, string? sharedName = null) => _degerler.TryRemove(Anahtar(key, sharedName), out _);

        public void Clear(string? sharedName = null)
        {
            foreach (var k in _degerler.Keys.Where(k => k.StartsWith($"{sharedName}/")))
                _degerler.TryRemove(k, out _);
        }

        public void Set<T>(string key, T value, string? sharedName = null) => _degerler[Anahtar(key, sharedName)] = value;

        public T Get<T>(string key, T defaultValue, string? sharedName = null) =>
            _degerler.TryGetValue(Anahtar(key, sharedName), out var v) && v is T t ? t : defaultValue;
    }

    /// <summary>
    /// Strings are kept in memory with no encryption or persistence, unlike the platform
    /// SecureStorage.
    /// </summary>
    public class BellekGuvenliDepo : ISecureStorage
    {
        private readonly ConcurrentDictionary<string, string> _degerler = new();

        public Task<string?> GetAsync(string key) => Task.FromResult(_degerler.TryGetValue(key, out var v) ? v : null);

        public Task SetAsync(string key, string value)
        {
            _degerler[key] = value;
            return Task.CompletedTask;
        }

        public bool Remove(string key) => _degerler.TryRemove(key, out _);

        public void RemoveAll() => _degerler.Clear();
    }

    // Açılacak adresi ya da dosyayı açmak yerine cihazın ekranına yazar
    public class YaziciBaslatici : ILauncher
    {
        private readonly Action<string> _yaz;

        public YaziciBaslatici(Action<string> yaz)
        {
            _yaz = yaz;
        }

        /// <summary>
        /// Every URI counts as openable here, whereas a real launcher checks for an app that can
        /// handle it.
        /// </summary>
        public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);

        public Task<bool> OpenAsync(Uri uri)
        {
            _yaz($"Açıldı: {uri}");
            return Task.FromResult(true);
        }

        public Task<bool> OpenAsync(OpenFileRequest request)
        {
            var dosya = new FileInfo(request.File!.FullPath);
            _yaz($"Dosya açıldı: {dosya.Name} ({dosya.Length} bayt)");
            return Task.FromResult(true);
        }

        public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);
    }

    /// <summary>
    /// No share sheet appears; the shared text or URI, or each file's name and size, is written out
    /// instead.
    /// </summary>
    public class YaziciPaylasim : IShare
    {
        private readonly Action<string> _yaz;

        public YaziciPaylasim(Action<string> yaz)
        {
            _yaz = yaz;
        }

        public Task RequestAsync(ShareTextRequest request)
        {
            _yaz($"Paylaşıldı: {request.Text ?? request.Uri}");
            return Task.CompletedTask;
        }

        public Task RequestAsync(ShareFileRequest request) => RequestAsync(new ShareMultipleFilesRequest(request.Title ?? "", new[] { request.File! }));

        public Task RequestAsync(ShareMultipleFilesRequest request)
        {
            foreach (var f in request.Files!)
                _yaz($"Paylaşıldı: {Path.GetFileName(f.FullPath)} ({new FileInfo(f.FullPath).Length} bayt)");
            return Task.CompletedTask;
        }
    }

    public class GeciciDosyaSistemi : IFileSystem
    {
        /// <summary>
        /// Each instance gets a fresh temporary folder, so app data does not carry over between
        /// runs.
        /// </summary>
        private readonly string _kok = Directory.CreateTempSubdirectory("dalvozo-cihaz-").FullName;

        public string CacheDirectory => Directory.CreateDirectory(Path.Combine(_kok, "cache")).FullName;

        public string AppDataDirectory => Directory.CreateDirectory(Path.Combine(_kok, "data")).FullName;

        public Task<Stream> OpenAppPackageFileAsync(string filename) => Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));

        public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
    }

    public static class Hizmetler
    {
        // Essentials cephelerinin uygulamayı alan internal metodları
        public static void Kur(Action<string> yaz)
        {
            Ver(typeof(Preferences), "SetDefault", new BellekTercihler());
            Ver(typeof(SecureStorage), "SetDefault", new BellekGuvenliDepo());
            Ver(typeof(Launcher), "SetDefault", new YaziciBaslatici(yaz));
            Ver(typeof(Share), "SetDefault", new YaziciPaylasim(yaz));
            Ver(typeof(FileSystem), "SetCurrent", new GeciciDosyaSistemi());
        }

        private static void Ver(Type cephe, string metod, object uygulama)
        {
            var m = cephe.GetMethod(metod, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
                ?? throw new MissingMethodException(cephe.Name, metod);
            m.Invoke(null, new[] { uygulama });
        }
    }
}
