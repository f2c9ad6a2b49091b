// Cihaz yerine geçen parça: pencere, Shell ve sayfalar için hiçbir şey çizmeyen handler'lar ve
// DisplayAlert'i cihazın uyarı listesine bağlayan servis sağlayıcı.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Handlers;

namespace Dalvozo.Stubs.Device
{
    /// <summary>
    /// Both this and BosGorunumHandler create a bare object as the platform element and use an
    /// empty mapper, so no property change reaches a native view.
    /// </summary>
    public class BosPencereHandler : ElementHandler<IWindow, object>
    {
        public BosPencereHandler() : base(new PropertyMapper<IWindow>())
        {
        }

        protected override object CreatePlatformElement() => new object();
    }

    public class BosGorunumHandler : ViewHandler<IView, object>
    {
        public BosGorunumHandler() : base(new PropertyMapper<IView>())
        {
        }

        protected override object CreatePlatformView() => new object();
    }

    // Uygulamanın servislerine ek olarak DisplayAlert'in aradığı anahtarlı servisi verir
    public class UyariServisleri : IServiceProvider, IKeyedServiceProvider
    {
        private const string UyariAnahtari = "Microsoft.Maui.Controls.DisplayAlert";
        private readonly IServiceProvider _ic;
        private readonly Func<Page, AlertArguments, Task<bool>> _uyari;

        public UyariServisleri(IServiceProvider ic, Func<Page, AlertArguments, Task<bool>> uyari)
        {
            _ic = ic;
            _uyari = uyari;
        }

        public object? GetService(Type serviceType) => _ic.GetService(serviceType);

        public object? GetKeyedService(Type serviceType, object? serviceKey)
        {
            if (UyariAnahtari.Equals(serviceKey) && serviceType.IsInstanceOfType(_uyari))
                return _uyari;
            return (_ic as IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey);
        }

        public object GetRequiredKeyedService(Type serviceType, object? serviceKey) =>
            GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException($"Servis yok: {serviceType} {serviceKey}");
    }
}
