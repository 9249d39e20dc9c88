/*
 * Measures elapsed time with the Windows performance counter. The constructor reads the counter
 * frequency in ticks per second, Start and Stop record raw counter values, and each duration is a
 * tick difference divided by that frequency, in seconds.
 */
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Security;

namespace TELVINIA.Utils {
	public class HiPerfTimer
	{
		[DllImport("Kernel32.dll")]
		[SuppressUnmanagedCodeSecurity]
		public static extern bool QueryPerformanceCounter(out long lpPerformanceCount);

		[DllImport("Kernel32.dll")]
		[SuppressUnmanagedCodeSecurity]
		public static extern bool QueryPerformanceFrequency(out long lpFrequency);


		private long startTime, stopTime;
		private long freq;

		public HiPerfTimer(bool start)
		{
			startTime = 0;
			stopTime = 0;
			// A false return means there is no usable counter; the parameterless Win32Exception
			// carries the last Win32 error.
			if (QueryPerformanceFrequency(out freq) == false) {
				// high-performance counter not supported
				throw new Win32Exception();
			}
			if (start) Start();
		}
		public HiPerfTimer() : this(false) { }

    public void Start() {
      QueryPerformanceCounter(out startTime);
    }
    public void Stop() {
      QueryPerformanceCounter(out stopTime);
    }

		public double Duration {
			// Reading Duration calls Stop, so each read moves StopTime forward and measures from
			// the last Start to now.
			get { Stop(); return (double)(stopTime - startTime) / (double)freq; }
		}

    public long StartTime { get { return startTime; } }
    public long StopTime { get { return stopTime; } }
    public long Current {
      get { long t; QueryPerformanceCounter(out t); return t; }
    }
    public double CalcDuration(long startTime, long stopTime) {
      return (double)(stopTime-startTime) / (double)freq;
    }

		public override string ToString() { return ToString("ms"); }

    public string ToString(string timeSlice) { return ToString(timeSlice, false); }
    public string ToString(bool reset) { return ToString("ms", reset); }
		public string ToString(string timeSlice, bool reset) {
			string str;
			// For example, 30,000 ticks at 10,000,000 per second is 0.003 s, shown as 3 for "ms";
			// any other slice string gives seconds.
			switch(timeSlice) {
				case "ms":
					str = (Duration * 1000.0).ToString();
					break;
				default:
					str = this.Duration.ToString();
					break;
			}
			if(reset) this.Start();
			return str;
		}

	}
}
