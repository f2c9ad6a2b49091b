/*
 * Sets up an end-to-end test session. It either starts the stub server in process on a loopback
 * port chosen by the OS, or uses an address it is given. It then publishes that address through
 * DALVOZO_API and creates the Cihaz, and offers helpers to send commands and render the screen.
 * SahteSunucu is a minimal HttpListener that answers every request with a body from a callback.
 * Tests run one at a time because the environment variable and the synchronization context are
 * process-wide.
 */
using System.Net;
using System.Net.Sockets;
using Dalvozo.Stubs.Device;
using Dalvozo.Stubs.Server;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dalvozo.Tests
{
    // Bir test için sunucu (süreç içinde, boş bir loopback portunda) ve uygulamayı çalıştıran cihaz
    public sealed class Oturum : IDisposable
    {
        /// <summary>
        /// Captured at construction so that Dispose can restore the context that was current before
        /// the session.
        /// </summary>
        private readonly SynchronizationContext? _oncekiBaglam = SynchronizationContext.Current;
        private readonly WebApplication? _sunucu;

        public Oturum(string? adres = null)
        {
            if (adres == null)
            {
                // Port 0 lets the OS choose a free port. The real address exists only after
                // StartAsync, which is why it is read from Urls afterwards.
                _sunucu = Dalvozo.Stubs.Server.Program.Olustur(new[] { "--urls", "http://127.0.0.1:0" });
                _sunucu.StartAsync().GetAwaiter().GetResult();
                adres = _sunucu.Urls.First();
            }
            Adres = adres;
            // Set before the Cihaz is constructed, so anything it reads at startup sees this
            // session's address.
            Environment.SetEnvironmentVariable("DALVOZO_API", Adres);
            Cihaz = new Cihaz();
        }

        public string Adres { get; }
        public Cihaz Cihaz { get; }
        /// <summary>
        /// Works only when the session started its own server. When an address was passed in,
        /// _sunucu is null and this throws.
        /// </summary>
        public Depo Depo => _sunucu!.Services.GetRequiredService<Depo>();
        public Page Sayfa => Cihaz.GecerliSayfa!;
        public string Ekran => Cihaz.Ciz();

        // Komutsuz başlatılan işler için: uygulama boşta kalana kadar çalıştırıp çizer
        public string Bekle()
        {
            // Fails the test if the device does not report reaching idle.
            Assert.True(Cihaz.BosaKadarCalistir());
            return Cihaz.Ciz();
        }

        /// <summary>
        /// Commands run in order and only the screen after the last one is returned. With no
        /// commands the result is an empty string.
        /// </summary>
        public string Komut(params string[] komutlar)
        {
            string ekran = "";
            foreach (var k in komutlar)
                ekran = Cihaz.Komut(k);
            return ekran;
        }

        public void Dispose()
        {
            SynchronizationContext.SetSynchronizationContext(_oncekiBaglam);
            // Waits synchronously for the server to shut down. There is nothing to dispose when an
            // external address was used.
            _sunucu?.DisposeAsync().AsTask().Wait();
        }
    }

    // Sunucunun hiç göndermediği cevap biçimleri için testin kendi loopback dinleyicisi
    public sealed class SahteSunucu : IDisposable
    {
        private readonly HttpListener _dinleyici = new();

        public SahteSunucu(Func<string, string> cevap)
        {
            // Binding to port 0 finds a free port. The listener is then stopped so that
            // HttpListener can take the same port.
            var tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            Adres = $"http://127.0.0.1:{((IPEndPoint)tcp.LocalEndpoint).Port}";
            tcp.Stop();
            _dinleyici.Prefixes.Add(Adres + "/");
            _dinleyici.Start();
            // The background loop passes each request's path and query to the callback and writes
            // the reply as UTF-8. It ends once Dispose closes the listener.
            Task.Run(async () =>
            {
                while (_dinleyici.IsListening)
                {
                    var ctx = await _dinleyici.GetContextAsync();
                    var govde = System.Text.Encoding.UTF8.GetBytes(cevap(ctx.Request.Url!.PathAndQuery));
                    await ctx.Response.OutputStream.WriteAsync(govde);
                    // No status or content type is set, so the listener's defaults are sent with
                    // the body.
                    ctx.Response.Close();
                }
            });
        }

        public string Adres { get; }

        public void Dispose() => _dinleyici.Close();
    }
}
