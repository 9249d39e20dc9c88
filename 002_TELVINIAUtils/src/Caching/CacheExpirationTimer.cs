using System;
using System.Threading;

namespace TELVINIA.Utils.Caching
{
	/// <summary>
	/// Periodic timer that drives the expiration polling of a cache store. Start arms it (a second
	/// Start while running does nothing), Stop disarms it. Suspend and Resume bracket a poll or a
	/// clean-up: while suspended the callback does not fire, and Resume re-arms the timer only if it
	/// was not stopped in the meantime. Suspends nest.
	/// </summary>
	public class CacheExpirationTimer : IDisposable
	{
		private readonly object _lock = new object();
		private readonly TimerCallback _callback;
		private readonly int _period;
		private Timer _timer;
		private bool _running;
		private int _suspendCount;

		public CacheExpirationTimer(TimerCallback callback, int periodInMilliseconds)
		{
			if (callback == null) throw new ArgumentNullException("callback");
			if (periodInMilliseconds <= 0) throw new ArgumentOutOfRangeException("periodInMilliseconds");
			_callback = callback;
			_period = periodInMilliseconds;
		}

		public int Period { get { return _period; } }

		public bool IsRunning { get { lock (_lock) return _running; } }

		public void Start()
		{
			lock (_lock)
			{
				if (_running) return;
				_running = true;
				arm();
			}
		}

		public void Stop()
		{
			lock (_lock)
			{
				_running = false;
				disarm();
			}
		}

		public void Suspend()
		{
			lock (_lock)
			{
				_suspendCount++;
				disarm();
			}
		}

		public void Resume()
		{
			lock (_lock)
			{
				if (_suspendCount > 0) _suspendCount--;
				if (_running) arm();
			}
		}

		private void arm()
		{
			if (_suspendCount > 0) return;
			if (_timer == null)
				_timer = new Timer(_callback, null, _period, _period);
			else
				_timer.Change(_period, _period);
		}

		private void disarm()
		{
			if (_timer != null) _timer.Change(Timeout.Infinite, Timeout.Infinite);
		}

		public void Dispose()
		{
			lock (_lock)
			{
				_running = false;
				if (_timer != null)
				{
					_timer.Dispose();
					_timer = null;
				}
			}
		}
	}
}
