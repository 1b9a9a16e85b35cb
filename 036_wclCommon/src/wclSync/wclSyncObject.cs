/*
 * Gives disposable objects one cleanup path: Dispose and the finalizer both call Free, and once
 * Free returns, a flag makes later calls do nothing.
 */
using System;

namespace wclSync
{
  public abstract class wclSyncObject: IDisposable
  {
    private bool FDisposed;

    private void Dispose(bool Disposing)
    {
        if (FDisposed)
            return;
            
        Free(Disposing);
        
        FDisposed = true;
    }

    protected wclSyncObject()
    {
        FDisposed = false;
    }

    /// <summary>
    /// Disposing is true when called from Dispose and false when called from the finalizer.
    /// </summary>
    protected virtual void Free(bool Disposing)
    {
    }

    protected bool Disposed
    {
      get { return FDisposed; }
    }

    ~wclSyncObject()
    {
        Dispose(false);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
  }
}
