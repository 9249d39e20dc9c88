using System;
using System.Threading;

namespace TELVINIA.Utils.Threading
{
	///<summary>
  ///Wrapper class used to synchronize read and write calls to a class.
	///Tries to use the same syntax as Windows.Forms.Control.Invoke().
	///</summary>
  ///<remark>
  ///This is almost like a monitor, except that access to the object
  ///through a monitor is totally unrestricted.  I.e. can call the
  ///Enter() and then can mess with the object directly.  With this
  ///class, you can only access the object using the Read() and
  ///Write() methods.  This is to prevent a developer from accidentally
  ///accessing the protected shared resource without going thru the
  ///protected wrapper.
  ///</remark>
	public class Synchronizer : Synchronizer<Object> {

    public Synchronizer(bool supportRecursion = false):base(null, supportRecursion) {
      this._shared = new object();
		}
	}

  public class Synchronizer<TImpl> : Synchronizer<TImpl, TImpl, TImpl> {
    
    public Synchronizer(TImpl shared, bool supportRecursion = false) : base(shared, supportRecursion) { }
  }

  public class Synchronizer<TImpl, TIRead, TIWrite> where TImpl : TIWrite, TIRead {
    private ReaderWriterLockSlim _lock;

    protected TImpl _shared;

    public Synchronizer(TImpl shared, bool supportRecursion = false) {
      this._shared = shared;
      _lock = new ReaderWriterLockSlim(supportRecursion ?
        LockRecursionPolicy.SupportsRecursion :
        LockRecursionPolicy.NoRecursion);
    }

    public bool IsReadLockHeld { 
      get => _lock.IsReadLockHeld;
    }

    public bool IsUpgradeableReadLockHeld {
      get => _lock.IsUpgradeableReadLockHeld;
    }

    public bool IsWriteLockHeld {
      get => _lock.IsWriteLockHeld;
    }

    public void Read(Action<TIRead> functor)
    {
      _lock.EnterReadLock();
      try {
        functor(_shared);
      } finally {
        _lock.ExitReadLock();
      }
    }

    public void UpgradeableRead(Action<TIRead> functor)
    {
      _lock.EnterUpgradeableReadLock();
      try {
        functor(_shared);
      } finally {
        _lock.ExitUpgradeableReadLock();
      }
    }

    public void Write(Action<TIWrite> functor)
    {
      _lock.EnterWriteLock();
      try {
        functor(_shared);
      } finally {
        _lock.ExitWriteLock();
      }
    }
  }
}
