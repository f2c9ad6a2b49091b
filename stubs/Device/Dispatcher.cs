// Cihaz yerine geçen parça: uygulamanın ana iş parçacığı. Kuyruğa konan işler, cihazı çalıştıran
// iş parçacığında sırayla çalışır; MAUI'nin Dispatcher'ı ve async devamları buraya gelir.
using System.Collections.Concurrent;
using Microsoft.Maui.Dispatching;

namespace Dalvozo.Stubs.Device
{
    public class AnaIsParcacigi : IDispatcher, IDispatcherProvider
    {
        private readonly BlockingCollection<Action> _kuyruk = new();
        private readonly Thread _sahip = Thread.CurrentThread;

        public AnaIsParcacigi()
        {
            SynchronizationContext.SetSynchronizationContext(new Baglam(this));
        }

        public bool IsDispatchRequired => Thread.CurrentThread != _sahip;

        /// <summary>
        /// Queued actions run only when BirIsCalistir takes them on the caller's thread; unlike a
        /// platform dispatcher, nothing empties the queue by itself.
        /// </summary>
        public bool Dispatch(Action action)
        {
            _kuyruk.Add(action);
            return true;
        }

        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            Task.Delay(delay).ContinueWith(_ => Dispatch(action));
            return true;
        }

        public IDispatcherTimer CreateTimer() => new Zamanlayici(this);

        /// <summary>
        /// Returns this instance on every thread, whereas MAUI gives null on a thread without a
        /// dispatcher.
        /// </summary>
        public IDispatcher? GetForCurrentThread() => this;

        // Bitmemiş async void işleyiciler (dokunma, seçim olayları) sayısı
        public int SuranIsler => Volatile.Read(ref _suranIsler);

        private int _suranIsler;

        // Sıradaki işi en fazla bekleme süresi kadar bekleyip çalıştırır; iş yoksa false döner
        public bool BirIsCalistir(int beklemeMs) 
        {
            if (!_kuyruk.TryTake(out var is_, beklemeMs))
                return false;
            is_();
            return true;
        }

        private class Baglam : SynchronizationContext
        {
            private readonly AnaIsParcacigi _ana;

            public Baglam(AnaIsParcacigi ana)
            {
                _ana = ana;
            }

            public override void Post(SendOrPostCallback d, object? state) => _ana.Dispatch(() => d(state));

            public override void Send(SendOrPostCallback d, object? state)
            {
                // The base SynchronizationContext runs the callback on any thread; this one throws
                // when called off the owning thread.
                if (_ana.IsDispatchRequired)
                    throw new InvalidOperationException("Send yalnızca ana iş parçacığında çalışır.");
                d(state);
            }

            public override SynchronizationContext CreateCopy() => this;

            public override void OperationStarted() => Interlocked.Increment(ref _ana._suranIsler);

            public override void OperationCompleted() => Interlocked.Decrement(ref _ana._suranIsler);
        }

        private class Zamanlayici : IDispatcherTimer
        {
            private readonly AnaIsParcacigi _ana;
            private Timer? _timer;

            public Zamanlayici(AnaIsParcacigi ana)
            {
                _ana = ana;
            }

            public TimeSpan Interval { get; set; }
            public bool IsRepeating { get; set; } = true;
            public bool IsRunning => _timer != null;
            public event EventHandler? Tick;

            public void Start()
            {
                Stop();
                _timer = new Timer(_ => _ana.Dispatch(() =>
                {
                    if (!IsRepeating)
                        Stop();
                    Tick?.Invoke(this, EventArgs.Empty);
                }), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
            }

            public void Stop()
            {
                _timer?.Dispose();
                _timer = null;
            }
        }
    }
}
