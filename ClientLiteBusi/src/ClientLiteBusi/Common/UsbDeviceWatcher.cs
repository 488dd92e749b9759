/*
 * Watches WMI for device arrival and removal events and merges bursts of them into one Changed
 * callback after a quiet period. Start creates two event watchers and a disabled timer. Each event
 * records its kind, sets a pending flag and pushes the timer back. When the timer fires, Raise
 * clears the flag and reports the last kind seen. Stop disposes everything and clears the flag.
 */
using System;
using System.Management;
using System.Threading;

namespace ClientLiteBusi.Common
{
    /// <summary>
    /// WMI 监听 USB 设备插拔，带防抖。
    /// Win32_DeviceChangeEvent 可能一次触发多条，
    /// 这里用一个粗防抖 Timer 把短时间内的多条事件合并成一次事件回调，
    /// 上层只做"重新扫描"即可，不需要知道是哪种 ChangeType。
    /// </summary>
    public sealed class UsbDeviceWatcher : IDisposable
    {
        public sealed class UsbChangedEventArgs : EventArgs
        {
            public UsbChangeKind Kind { get; }
            public UsbChangedEventArgs(UsbChangeKind kind) => Kind = kind;
        }

        public enum UsbChangeKind { Arrived, Removed }

        public event EventHandler<UsbChangedEventArgs>? Changed;

        private readonly int _debounceMs;
        private ManagementEventWatcher? _arrival;
        private ManagementEventWatcher? _removal;
        private Timer? _timer;
        private int _pending;
        private UsbChangeKind _lastKind;
        private bool _started;

        public UsbDeviceWatcher(int debounceMs = 350)
        {
            // Values below 50 are raised to 50, so 10 becomes 50 while the default 350 is kept.
            _debounceMs = Math.Max(50, debounceMs);
        }

        public void Start()
        {
            if (_started) return;
            _started = true;

            // EventType: 2 = device arrival, 3 = device removal
            _arrival = new ManagementEventWatcher(
                new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 2"));
            _removal = new ManagementEventWatcher(
                new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 3"));

            _arrival.EventArrived += (_, _) => Schedule(UsbChangeKind.Arrived);
            _removal.EventArrived += (_, _) => Schedule(UsbChangeKind.Removed);

            _arrival.Start();
            _removal.Start();

            // The timer is created disabled and only Schedule arms it.
            _timer = new Timer(_ => Raise(), null, Timeout.Infinite, Timeout.Infinite);
        }

        public void Stop()
        {
            if (!_started) return;
            _started = false;

            if (_arrival != null)
            {
                try { _arrival.Stop(); } catch { }
                _arrival.Dispose();
                _arrival = null;
            }
            if (_removal != null)
            {
                try { _removal.Stop(); } catch { }
                _removal.Dispose();
                _removal = null;
            }
            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }
            // Clearing the flag makes a timer callback that is already queued return without
            // raising.
            Interlocked.Exchange(ref _pending, 0);
        }

        public void Dispose() => Stop();

        private void Schedule(UsbChangeKind kind)
        {
            // The local copy keeps a concurrent Stop, which nulls the field, from causing a null
            // dereference here.
            var timer = _timer;
            if (!_started || timer == null) return;
            _lastKind = kind;
            Interlocked.Exchange(ref _pending, 1);
            // Each event restarts the one-shot countdown, so events 100 ms apart with a 350 ms
            // debounce give one callback 350 ms after the last.
            try { timer.Change(_debounceMs, Timeout.Infinite); }
            catch (ObjectDisposedException) { }
        }

        private void Raise()
        {
            // Only a callback that finds the flag set raises, and it resets the flag in the same
            // atomic step.
            if (Interlocked.Exchange(ref _pending, 0) == 0) return;
            // Handler exceptions are swallowed so they never escape on the timer thread.
            try { Changed?.Invoke(this, new UsbChangedEventArgs(_lastKind)); }
            catch { }
        }
    }
}
