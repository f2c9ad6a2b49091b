// Cihaz yerine geçen parça: telefon ya da emülatör olmadan uygulamayı çalıştırır. MauiProgram ile
// uygulamayı başlatır, pencereye, Shell'e ve sayfalara boş handler verir, yazılan komutları
// (tap, type, pick, select, check, slide, back, go) sayfadaki kontrollere uygular ve geçerli
// sayfayı metin olarak çizer.
using System.Collections;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;

namespace Dalvozo.Stubs.Device
{
    public class Cihaz
    {
        private static int _httpIstekleri;
        private static ActivityListener? _httpDinleyici;

        private readonly MauiContext _baglam;
        private readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> _ogeGorunumleri = new();
        private readonly HashSet<View> _ogeKokleri = new();
        private int _cizilenUyari;
        private int _cizilenOlay;

        public AnaIsParcacigi Ana { get; }
        public Shell Kabuk { get; }
        public List<string> Uyarilar { get; } = new();
        public List<string> Olaylar { get; } = new();
        public List<Exception> Hatalar { get; } = new();

        /// <summary>
        /// Replaces a device launch. The app is still built through MauiProgram, but the window,
        /// shell and pages get handlers that draw nothing, and UI work runs only while
        /// BosaKadarCalistir pumps the queue.
        /// </summary>
        public Cihaz()
        {
            HttpDinle();
            Ana = new AnaIsParcacigi();
            DispatcherProvider.SetCurrent(Ana);
            Hizmetler.Kur(Olaylar.Add);

            var mauiApp = MauiProgram.CreateMauiApp();
            _baglam = new MauiContext(new UyariServisleri(mauiApp.Services, UyariGoster));
            var uygulama = mauiApp.Services.GetRequiredService<IApplication>();
            var pencere = (Window)uygulama.CreateWindow(new ActivationState(_baglam));
            var pencereHandler = new BosPencereHandler();
            pencereHandler.SetMauiContext(_baglam);
            pencere.Handler = pencereHandler;

            Kabuk = (Shell)pencere.Page!;
            Kabuk.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Shell.CurrentState))
                    SayfaHazirla();
            };
            HandlerVer(Kabuk);
            SayfaHazirla();
            BosaKadarCalistir();
        }

        public Page? GecerliSayfa => Kabuk.CurrentPage;

        // Uygulamanın yaptığı HTTP istekleri sayılır; cevaplar gelene kadar uygulama boşta sayılmaz
        private static void HttpDinle()
        {
            if (_httpDinleyici != null)
                return;
            _httpDinleyici = new ActivityListener
            {
                ShouldListenTo = kaynak => kaynak.Name == "System.Net.Http",
                Sample = (ref ActivityCreationOptions<ActivityContext> _) => ActivitySamplingResult.AllData,
                ActivityStarted = _ => Interlocked.Increment(ref _httpIstekleri),
                ActivityStopped = _ => Interlocked.Decrement(ref _httpIstekleri)
            };
            ActivitySource.AddActivityListener(_httpDinleyici);
        }

        /// <summary>
        /// Stands in for the platform alert dialog: nothing is displayed and nothing waits for a
        /// user, the text is added to Uyarilar and the task completes at once, giving false when
        /// there is no Accept button.
        /// </summary>
        private Task<bool> UyariGoster(Page sayfa, AlertArguments uyari)
        {
            var dugmeler = new[] { uyari.Accept, uyari.Cancel }.Where(d => d != null).ToList();
            Uyarilar.Add($"{uyari.Title}: {uyari.Message} [{string.Join("] [", dugmeler)}]");
            // İlk düğmeye basılmış gibi cevaplanır
            return Task.FromResult(uyari.Accept != null);
        }

        private void HandlerVer(VisualElement gorunum)
        {
            if (gorunum.Handler != null)
                return;
            var handler = new BosGorunumHandler();
            handler.SetMauiContext(_baglam);
            gorunum.Handler = handler;
        }

        // Shell'in gösterdiği sayfayı yaratır ve ona handler verir
        private void SayfaHazirla()
        {
            var bolum = Kabuk.CurrentItem?.CurrentItem;
            if (bolum == null)
                return;
            Page sayfa = bolum.Stack.Count > 1
                ? bolum.Stack[^1]
                : ((IShellContentController)bolum.CurrentItem).GetOrCreateContent();
            HandlerVer(sayfa);
        }

        // Kuyruktaki işleri uygulama boşta kalana (ya da koşul sağlanana) kadar çalıştırır
        public bool BosaKadarCalistir(Func<bool>? kosul = null, int sinirMs = 30000)
        {
            var toplam = Stopwatch.StartNew();
            var sessiz = Stopwatch.StartNew();
            while (toplam.ElapsedMilliseconds < sinirMs)
            {
                bool calisti;
                try
                {
                    calisti = Ana.BirIsCalistir(10);
                }
                catch (Exception ex)
                {
                    Hatalar.Add(ex);
                    Olaylar.Add("Uygulama hatası: " + ex.Message);
                    calisti = true;
                }
                if (calisti || Volatile.Read(ref _httpIstekleri) > 0 || Ana.SuranIsler > 0 || ThreadPool.PendingWorkItemCount > 0)
                {
                    sessiz.Restart();
                    continue;
                }
                if (kosul != null ? kosul() : sessiz.ElapsedMilliseconds >= 200)
                    return true;
            }
            return false;
        }

        // Bir komutu uygular, uygulama boşta kalınca sayfayı çizer
        public string Komut(string satir)
        {
            try
            {
                Uygula(satir.Trim());
            }
            catch (Exception ex)
            {
                Olaylar.Add("Komut yapılamadı: " + ex.Message);
            }
            BosaKadarCalistir();
            return Ciz();
        }

        private void Uygula(string satir)
        {
            int bosluk = satir.IndexOf(' ');
            string komut = bosluk < 0 ? satir : satir[..bosluk];
            string arguman = bosluk < 0 ? "" : satir[(bosluk + 1)..].Trim();
            var sayfa = GecerliSayfa ?? throw new InvalidOperationException("Sayfa yok.");

            switch (komut.ToLowerInvariant())
            {
                case "tap":
                    Dokun(sayfa, arguman);
                    break;
                case "type":
                    {
                        var (alan, metin) = Bul<InputView>(sayfa, arguman, g => g.Placeholder);
                        alan.Text = metin;
                        break;
                    }
                case "pick":
                    {
                        var (secici, sira) = Bul<Picker>(sayfa, arguman, p => p.Title);
                        secici.SelectedIndex = int.Parse(sira);
                        break;
                    }
                case "select":
                    {
                        var (liste, sira) = Bul<ItemsView>(sayfa, arguman, _ => null);
                        var oge = (liste.ItemsSource as IEnumerable)!.Cast<object>().ElementAt(int.Parse(sira));
                        ((SelectableItemsView)liste).SelectedItem = oge;
                        break;
                    }
                case "check":
                    {
                        var (kutu, _) = Bul<CheckBox>(sayfa, arguman, _ => null);
                        kutu.IsChecked = !kutu.IsChecked;
                        break;
                    }
                case "slide":
                    {
                        var (kaydirici, deger) = Bul<Slider>(sayfa, arguman, _ => null);
                        kaydirici.Value = double.Parse(deger, System.Globalization.CultureInfo.InvariantCulture);
                        break;
                    }
                case "back":
                    Kabuk.SendBackButtonPressed();
                    break;
                case "go":
                    Izle(Kabuk.GoToAsync(arguman));
                    break;
                default:
                    throw new InvalidOperationException($"Bilinmeyen komut: {komut}");
            }
        }

        private async void Izle(Task gorev)
        {
            try
            {
                await gorev;
            }
            catch (Exception ex)
            {
                Olaylar.Add("Gidilemedi: " + ex.Message);
            }
        }

        // Metni eşleşen düğmeye, araç çubuğu öğesine ya da dokunma hareketi olan görünüme dokunur
        private void Dokun(Page sayfa, string metin)
        {
            var adaylar = new List<(string Metin, Action Dokunus)>();
            foreach (var t in sayfa.ToolbarItems)
                adaylar.Add((t.Text, () => ((IMenuItemController)t).Activate()));
            foreach (var (el, _) in Gez(sayfa, 0))
            {
                if (el is Button b)
                    adaylar.Add((b.Text, () =>
                    {
                        // On a device, tapping a disabled button does nothing; here it throws, and
                        // Komut reports the command as failed.
                        if (!b.IsEnabled)
                            throw new InvalidOperationException($"[{b.Text}] pasif.");
                        b.SendClicked();
                    }));
                else if (el is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                    adaylar.Add((string.Join(" ", Gez(v, 0).Select(x => Tanim(x.El, null)).Where(t => t != null)), () =>
                    {
                        foreach (var jest in v.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                        {
                            // No real touch exists here, so the recognizer's non-public SendTapped
                            // is called by reflection with the view followed by nulls for any
                            // remaining parameters.
                            var gonder = typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic)!;
                            gonder.Invoke(jest, new object?[] { v }.Concat(new object?[gonder.GetParameters().Length - 1]).ToArray());
                        }
                    }));
            }
            var secilen = adaylar.FirstOrDefault(a => string.Equals(a.Metin?.Trim(), metin, StringComparison.OrdinalIgnoreCase));
            secilen.Dokunus ??= adaylar.FirstOrDefault(a => a.Metin != null && a.Metin.Contains(metin, StringComparison.OrdinalIgnoreCase)).Dokunus;
            (secilen.Dokunus ?? throw new InvalidOperationException($"Dokunulacak şey yok: {metin}"))();
        }

        // Bir kontrolü x:Name ya da etiketiyle (en uzun eşleşme) bulur; geri kalan metni de döner
        private (T Kontrol, string Kalan) Bul<T>(Page sayfa, string arguman, Func<T, string?> etiket) where T : Element
        {
            var adlar = Adlar(sayfa);
            var adaylar = Gez(sayfa, 0).Select(x => x.El).OfType<T>()
                .SelectMany(k => new[] { adlar.GetValueOrDefault(k), etiket(k) }.Where(a => !string.IsNullOrEmpty(a)).Select(a => (Kontrol: k, Ad: a!)))
                .OrderByDescending(x => x.Ad.Length);
            foreach (var (kontrol, ad) in adaylar)
            {
                if (arguman.Equals(ad, StringComparison.OrdinalIgnoreCase))
                    return (kontrol, "");
                if (arguman.StartsWith(ad + " ", StringComparison.OrdinalIgnoreCase))
                    return (kontrol, arguman[(ad.Length + 1)..]);
            }
            throw new InvalidOperationException($"Bulunamadı: {arguman}");
        }

        // Sayfanın alanlarındaki kontrollerin adları (XAML'deki x:Name ya da koddaki alan adı)
        private static Dictionary<Element, string> Adlar(Page sayfa)
        {
            var adlar = new Dictionary<Element, string>();
            foreach (var alan in sayfa.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (alan.GetValue(sayfa) is Element el)
                    adlar.TryAdd(el, alan.Name);
            return adlar;
        }

        // Görünür öğeleri derinlikleriyle sırayla verir; listelerin öğeleri şablonlarıyla yaratılır
        private IEnumerable<(Element El, int Derinlik)> Gez(Element el, int derinlik)
        {
            if (el is VisualElement ve && !ve.IsVisible)
                yield break;
            yield return (el, derinlik);

            IEnumerable<Element> cocuklar;
            if (el is ItemsView liste)
            {
                var ogeler = (liste.ItemsSource as IEnumerable)?.Cast<object>().ToList() ?? new List<object>();
                cocuklar = ogeler.Count == 0
                    ? new[] { liste.EmptyView as Element ?? (liste.EmptyView is string s ? new Label { Text = s } : null) }.OfType<Element>()
                    : ogeler.Select(o => (Element)OgeGorunumu(liste, o));
            }
            else
            {
                cocuklar = ((IVisualTreeElement)el).GetVisualChildren().OfType<Element>();
            }
            foreach (var c in cocuklar.ToList())
                foreach (var x in Gez(c, derinlik + 1))
                    yield return x;
        }

        /// <summary>
        /// Unlike a CollectionView on a device, every item in ItemsSource gets a view at once,
        /// built from its template and cached per item object.
        /// </summary>
        private View OgeGorunumu(ItemsView liste, object oge)
        {
            var gorunumler = _ogeGorunumleri.GetOrCreateValue(liste);
            if (!gorunumler.TryGetValue(oge, out var gorunum))
            {
                var sablon = liste.ItemTemplate is DataTemplateSelector secici ? secici.SelectTemplate(oge, liste) : liste.ItemTemplate;
                gorunum = sablon?.CreateContent() as View ?? new Label { Text = oge.ToString() };
                gorunum.BindingContext = oge;
                gorunumler[oge] = gorunum;
                _ogeKokleri.Add(gorunum);
            }
            return gorunum;
        }

        // Bir öğenin ekrandaki metin karşılığı; çizilecek bir şeyi yoksa null
        private static string? Tanim(Element el, string? ad)
        {
            string adli = ad == null ? "" : ad + " ";
            switch (el)
            {
                case Label l:
                    string metin = l.FormattedText != null ? string.Concat(l.FormattedText.Spans.Select(s => s.Text)) : l.Text;
                    return string.IsNullOrWhiteSpace(metin) ? null : metin.Trim();
                case Button b:
                    return $"[{b.Text}]" + (b.IsEnabled ? "" : " (pasif)");
                case InputView g:
                    return $"{adli}<{g.Placeholder}: {g.Text}>";
                case Picker p:
                    return $"{adli}{p.Title}: " + string.Join(" ", p.Items.Select((o, i) => (i == p.SelectedIndex ? "*" : "") + $"{i}) {o}"));
                case CheckBox c:
                    return $"[{(c.IsChecked ? "x" : " ")}] {ad}";
                case Slider s:
                    return $"{adli}= {s.Value:0.##} ({s.Minimum:0.##}-{s.Maximum:0.##})";
                case Image i:
                    return i.Source switch
                    {
                        UriImageSource u => $"(resim {u.Uri})",
                        FileImageSource f => $"(resim {f.File})",
                        _ => null
                    };
                case WebView w:
                    return w.Source is UrlWebViewSource u2 ? $"(web {u2.Url})" : null;
                case ItemsView:
                    return ad == null ? null : $"-- {ad} --";
                default:
                    return null;
            }
        }

        // Uzun metinler ekranda tek satırın sonunda kesilir
        private static string Kisalt(string metin) => metin.Length <= 160 ? metin : metin[..160] + "…";

        public string Ciz()
        {
            var sb = new StringBuilder();
            var sayfa = GecerliSayfa;
            // Başlığı olmayan kök sayfa, sekmesinin başlığıyla çizilir
            var bolum = Kabuk.CurrentItem?.CurrentItem;
            string? baslik = string.IsNullOrEmpty(sayfa?.Title) && bolum?.Stack.Count <= 1 ? bolum.CurrentItem?.Title : sayfa?.Title;
            sb.AppendLine($"==== {baslik} ({Kabuk.CurrentState?.Location}) ====");
            if (sayfa != null)
            {
                if (sayfa.ToolbarItems.Count > 0)
                    sb.AppendLine(string.Join(" ", sayfa.ToolbarItems.Select(t => $"[{t.Text}]")));
                var adlar = Adlar(sayfa);
                bool madde = false;
                foreach (var (el, derinlik) in Gez(sayfa, 0))
                {
                    // Listedeki her öğenin ilk satırı madde işaretiyle başlar
                    madde |= el is View v && _ogeKokleri.Contains(v);
                    string? satir = Tanim(el, adlar.GetValueOrDefault(el));
                    if (satir == null)
                        continue;
                    sb.AppendLine(new string(' ', Math.Min(derinlik, 6)) + (madde ? "• " : "") + Kisalt(satir.ReplaceLineEndings(" ")));
                    madde = false;
                }
            }
            foreach (var u in Uyarilar.Skip(_cizilenUyari))
                sb.AppendLine("!! " + u);
            foreach (var o in Olaylar.Skip(_cizilenOlay))
                sb.AppendLine(">> " + o);
            _cizilenUyari = Uyarilar.Count;
            _cizilenOlay = Olaylar.Count;
            return sb.ToString();
        }
    }
}
