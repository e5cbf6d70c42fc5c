// CNeroListMakerAppStart.cs: how the add-in is created, launched and cancelled.

using System.Threading;
using Microsoft.MediaCenter.AddIn.ListMaker;

namespace MediaCenter.Nero.AddIn
{
  public partial class CNeroListMakerApp
  {
    public CNeroListMakerApp()
    {
      _bi = new CNeroLMBrandInfo(this);
      m_wrapper = new NeroMCEWrapper.CNeroWrapperClass();
      m_wrapper.ProgressUpdate += OnProgressUpdateCallback;
      m_wrapper.CompletionBurning += OnCompletionBurningCallback;
    }

    /// <summary>
    /// Returns at once: the list is burnt on _thread, and the result arrives through ce.
    /// </summary>
    public virtual void Launch(ListMakerList lml, ProgressChangedEventHandler pce, CompletionEventHandler ce)
    {
      _lml = lml;
      _pce = pce;
      _ce = ce;
      _thread = new Thread(new ThreadStart(ProcessList));
      _thread.Start();
    }

    public virtual void Cancel()
    {
      _fCancel = true;
      if (m_wrapper != null)
      {
        m_wrapper.Cancel();
      }
    }
  }
}
