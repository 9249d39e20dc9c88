/*
 * Records begin, checkpoint and end events of timed sections as XML-like Item elements, buffered
 * in a static StringBuilder and written to fileName through Helper.WriteToFile. Begin registers a
 * logItem under a new Guid in a shared Hashtable, Checkpoint and End look it up, and End removes
 * it. Each write measures time since the start and since the previous event. It then adds the time
 * spent writing to every open item's Correction, so logging overhead is left out of later
 * readings. Nothing is written while fileName is empty, and Flush writes out whatever remains in
 * the buffer.
 */
using System;
using System.Collections;
using System.Text;
using System.Collections.Generic;

using TELVINIA.Utils.Collections;

namespace TELVINIA.Utils.Diagnostics
{
	public class Profiling
	{
		private static StringBuilder _sb = new StringBuilder();
		/// <summary>
		/// Buffer length in characters that triggers a write.
		/// </summary>
		private static int _cacheSize = 5000000;
		public static string fileName = "";
		private static Hashtable _objects = new Hashtable();
		private static HiPerfTimer _timer = new HiPerfTimer(true);
		private static object syncRoot = new Object();

		public static int CacheSize
		{
			get { return _cacheSize; }
			set
			{
				// Smaller values are raised to the minimum, so 100 becomes 5000.
				if(value < 5000)
					_cacheSize = 5000;
				else
					_cacheSize = value;
			}
		}

		class logItem
		{
			private Guid _parent;
			private string _method;
			private long _start;
			/// <summary>
			/// A weak reference lets the profiled object be collected; Instance then returns null
			/// and no type name is logged.
			/// </summary>
			private WeakReference _instanceRef = null;
			private long _last = 0;
			/// <summary>
			/// Timer ticks of logging overhead accumulated while this item is open, subtracted from
			/// the current tick.
			/// </summary>
			private long _correction = 0;

			public logItem(Guid parent, object instance, string method, long start)
			{
				_parent = parent;
				if(instance != null)
					_instanceRef = new WeakReference(instance);
				_method = method;
				_start = start;
				// Starts equal to the start tick, so the first checkpoint's since-last time equals
				// its total time.
				Last = start;
			}

			public object Instance
			{
				get
				{
					if(_instanceRef == null || !_instanceRef.IsAlive)
						return null;

					return _instanceRef.Target;
				}
			}

			public string Method
			{
				get { return _method; }
			}

			public long Start
			{
				get { return _start; }
			}

			public long Correction
			{
				get { return _correction; }
				set { _correction = value; }
			}

			public long Last
			{
				get { return _last; }
				set { _last = value; }
			}

			public Guid Parent
			{
				get { return _parent; }
			}

		}


		public static Guid Begin(object instance, string method)
		{
			return Begin(instance, method, null);
		}

		public static Guid Begin(object instance, string method, object[] additionalArgs)
		{
			return Begin(Guid.Empty, instance, method, additionalArgs);
		}

		/// <summary>
		/// parent links nested sections; Guid.Empty marks a top-level one and is logged as an empty
		/// Parent attribute. The item is registered even when logging is off.
		/// </summary>
		public static Guid Begin(Guid parent, object instance, string method, object[] additionalArgs)
		{
			Guid guid = Guid.NewGuid();
			long start = _timer.Current;

			logItem item;
			if(instance == null)
				item = new logItem(parent, null, method, start);
			else
				item = new logItem(parent, instance, method, start);
				
			_objects.Add(guid, item);

			writeToLog("Begin", guid, item, additionalArgs);
			return guid;
		}

		public static long Checkpoint(Guid profilingGuid)
		{
			return Checkpoint(profilingGuid, null);
		}

		/// <summary>
		/// Returns the scaled elapsed time since Begin, 0 when logging is off, and -1 for an
		/// unknown Guid.
		/// </summary>
		public static long Checkpoint(Guid profilingGuid, object[] additionalArgs)
		{
			return writeToLog("Checkpoint", profilingGuid, additionalArgs);
		}

		public static long End(Guid profilingGuid)
		{
			return End(profilingGuid, null);
		}

		public static long End(Guid profilingGuid, object[] additionalArgs)
		{
			long res = writeToLog("End", profilingGuid, additionalArgs);
			// The item is removed after its End line is written, so later calls with this Guid
			// return -1.
			_objects.Remove(profilingGuid);
			return res;
		}

		private static long writeToLog(string action, Guid profilingGuid, object[] additionalArgs)
		{
			logItem item = _objects[profilingGuid] as logItem;

			return writeToLog(action, profilingGuid, item,additionalArgs);
		}

		private static long writeToLog(string action, Guid guid, logItem item, object[] additionalArgs)
		{
			// Checked before the item lookup, so with logging off even an unknown Guid returns 0.
			if(Tools.IsEmptyString(fileName))
				return 0;

			long elapsedTimeInTicks = _timer.Current;
			long elapsedTime;
			long elapsedSinceLast;
			long resultValue;

			if(item == null)
				return -1;
			
			// Example: start 100, current 500 and correction 50 give CalcDuration(100, 450),
			// scaled by 1000 and truncated to long.
			elapsedTime = (long)(_timer.CalcDuration(item.Start, elapsedTimeInTicks - item.Correction) * 1000);
			elapsedSinceLast = (long)(_timer.CalcDuration(item.Last, elapsedTimeInTicks - item.Correction) * 1000);
			resultValue = elapsedTime;
			// Stores the raw tick from this call, without the correction.
			item.Last = elapsedTimeInTicks;
			
			
			object instance = item.Instance;
			string instanceType = "";
			if(instance != null)
				instanceType = instance.GetType().ToString();

			string parent = item.Parent == Guid.Empty ? "" : item.Parent.ToString();
			_sb.AppendFormat("<Item Action=\"{0}\" Guid=\"{1}\" Parent=\"{7}\" Object=\"{2}\" Method=\"{3}\" Timestamp=\"{4}\" Elapsed=\"{5}\" ElapsedSinceLast=\"{6}\" >", action, guid, instanceType, item.Method, DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss.fffffff"), elapsedTime, elapsedSinceLast, parent);
			//additional args (if any)
			if(!TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(additionalArgs))
			{
				for(int i=0; i<additionalArgs.Length; i++)
				{
					object o = additionalArgs[i];
					// Each argument becomes its own Args element, formatted with its ToString
					// inside CDATA.
					_sb.AppendFormat("<Args><![CDATA[{0}]]></Args>", o);
				}
			}
			//close the item
			_sb.Append("</Item>\n");

			if(_sb.Length > CacheSize)
			{
				lock(syncRoot)
				{
					Helper.WriteToFile(fileName, _sb.ToString());
				}
				_sb.Length = 0;
			}

			// tm is the time spent in this call, added to every open item including this one; a
			// write taking 30 ticks raises each Correction by 30.
			long tm = (_timer.Current - elapsedTimeInTicks);
			ICollection collection = _objects.Values;
			foreach(logItem i in collection)
				i.Correction += tm;

			return resultValue;
		}

		/// <summary>
		/// Writes any buffered text still below CacheSize, which would otherwise never reach the
		/// file.
		/// </summary>
		public static void Flush()
		{
			if(_sb.Length > 0)
			{
				lock(syncRoot)
				{
					Helper.WriteToFile(fileName, _sb.ToString());
				}
				_sb.Length = 0;
			}
		}
	}
}
