using System;
using System.Threading;

namespace TELVINIA.Utils
{
	/// <summary>
	/// SingleInstance allows you to prevent more than 
	/// one instance of a Windows application on 
	/// the local or remote desktop.
	/// </summary> 
	public class SingleInstance
	{
		private Mutex _mutex;

		// This constructor is used by the actual process 
		// of checking whether the instance is the first one.
		// The name of the process is passed from the
		// calling instance. 
		public SingleInstance(string globalInstanceName)
		{
			// This mutex is thread safe
			_mutex = new Mutex(false, globalInstanceName); 
		}

		public bool IsApplicationRunning()
		{
			// Waits at most 1 ms, and true means another owner holds the named mutex. When it
			// returns false, this thread owns the mutex.
			return !_mutex.WaitOne(1, true);
		}

		~SingleInstance() 
		{
			try 
			{
				_mutex.ReleaseMutex();
			}
			catch(Exception)
			{
				// Ignoring it is ok.
			}
		}
	}
}
