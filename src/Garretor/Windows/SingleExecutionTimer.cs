/*
 * Wraps a repeating System.Timers.Timer, whose ticks arrive on pool threads. Each tick is
 * forwarded to Elapsed only when no earlier forwarded tick is still running. Start, Stop and
 * Dispose pass straight to the inner timer.
 */
using System;
using System.Threading;
using System.Timers;
using Timer = System.Timers.Timer;

namespace Garretor.Windows
{
    /// <summary>
    /// 单次执行定时器
    /// </summary>
    public interface ISingleExecutionTimer : IDisposable
    {
        event ElapsedEventHandler? Elapsed;

        void Start();

        void Stop();
    }

    /// <summary>
    /// Fires every interval; a tick that comes while the previous one still runs is skipped.
    /// </summary>
    public class SingleExecutionTimer : ISingleExecutionTimer
    {
        private readonly Timer _timer;

        private int _running = 0;

        public event ElapsedEventHandler? Elapsed;

        public SingleExecutionTimer(uint milliseconds)
        {
            _timer = new Timer(milliseconds) { AutoReset = true };
            _timer.Elapsed += Timer_Elapsed;
        }

        public void Start()
        {
            _timer.Start();
        }

        public void Stop()
        {
            _timer.Stop();
        }

        public void Dispose()
        {
            _timer.Dispose();
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Atomic 0→1 swap: only a tick that finds 0 runs. With a 100 ms interval and a 250 ms
            // handler, the ticks near 200 and 300 ms are dropped and the one near 400 ms runs.
            if (Interlocked.CompareExchange(ref _running, 1, 0) != 0)
                return;
            try
            {
                Elapsed?.Invoke(this, e);
            }
            finally
            {
                // Resets in finally, so a throwing handler does not block later ticks.
                Interlocked.Exchange(ref _running, 0);
            }
        }
    }
}
