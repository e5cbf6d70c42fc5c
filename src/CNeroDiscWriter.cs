/*
 * Presents the Nero wrapper as a Media Center disc writer: each DiscWriter member forwards to the
 * shared m_wrapper when one exists and otherwise answers from local fields or fixed values.
 * Format, fit-to-disc and blank state are mirrored locally, and the media-type, status-format and
 * ordering answers are computed from the cached _discFormat rather than from the wrapper. Erase is
 * asynchronous: the handler passed in is kept until the wrapper raises EraseCompletion, which
 * marks the disc blank and calls that handler. Cancel clears the cached state before handing off
 * to the base class.
 */
using System.Collections;
using Microsoft.Win32;
using Microsoft.MediaCenter.AddIn.DiscWriter;
using Microsoft.MediaCenter.AddIn.ListMaker;

namespace MediaCenter.Nero.AddIn
{
  public class CNeroDiscWriter : CNeroListMakerApp, DiscWriter, ListMakerApp
  {
    CNeroCDBrandInfo _cdbi = null;
    public CNeroDiscWriter()
    {
      // Base constructors have already run here; the subscription dereferences m_wrapper, so it
      // must be set by now or this line throws NullReferenceException.
      _cdbi = new CNeroCDBrandInfo(this);
      m_wrapper.EraseCompletion += OnEraseCompletion;
    }
    public override IBrandInfo BrandInfo
    {
      get
      {
        return _cdbi;
      }
    }

    #region DiscWriter Members

    public DiscFormat SupportedFormat
    {
      get
      {
        if (m_wrapper != null)
        {
          return (DiscFormat)m_wrapper.SupportedFormat;
        }
        else
          return (DiscFormat)0xff;
      }
    }
    DiscFormat _discFormat = DiscFormat.None;
    bool _fBlank = false;
    public DiscFormat SelectedFormat
    {
      get
      {
        if (m_wrapper != null)
        {
          return (DiscFormat)m_wrapper.SelectedFormat;
        }
        else
          return _discFormat;
      }
      // The value goes to both the wrapper and _discFormat; the getter prefers the wrapper, but
      // SupportedMediaTypes, PreferredStatusFormat and OrderIsImportant read only _discFormat.
      set
      {
        if (m_wrapper != null)
        {
          m_wrapper.SelectedFormat = (short)value;
        }
        _discFormat = value;
      }
    }
    bool _fitToDisc = false;
    public bool FitToDisc
    {
      get
      {
        if (m_wrapper != null)
        {
          return m_wrapper.FitToDisc;
        }
        else
          return _fitToDisc;
      }
      set
      {
        if (m_wrapper != null)
        {
          m_wrapper.FitToDisc = value;
        }
        _fitToDisc = value;
      }
    }

    public bool SupportsFitToDisc
    {
      get
      {
        if (m_wrapper != null)
          return m_wrapper.SupportsFitToDisc;
        else
          return true;
      }
    }

    /// <summary>
    /// A single fixed drive is reported, and SelectedDrive below discards whatever it is given.
    /// </summary>
    public string InUseDriveLetter
    {
      get
      {
        return "D";
      }
    }

    public ArrayList AvailableDrives
    {
      get
      {
        ArrayList drives = new ArrayList();
        drives.Add("D");
        return drives;
      }
    }

    public string SelectedDrive
    {
      set
      {
      }
    }

    CompletionEventHandler _erase_ce;
    public bool Erase(CompletionEventHandler ce)
    {
      // Kept until OnEraseCompletion runs; a later Erase call replaces it, and with no wrapper
      // nothing here ever invokes it.
      _erase_ce = ce;
      if (m_wrapper != null)
      {
        m_wrapper.Erase();
      }
      // Always return false, async operation
      return false;
    }

    private void OnEraseCompletion()
    {
      // Recorded so IsBlank still has an answer once the wrapper is gone; Cancel clears it again.
      _fBlank = true;
      if (_erase_ce != null)
        _erase_ce(null, new CompletionEventArgs());
    }

    public bool IsErasable
    {
      get
      {
        if (m_wrapper != null)
          return m_wrapper.IsErasable;
        else
          return false;
      }
    }

    public bool IsBlank
    {
      get
      {
        if (m_wrapper != null)
        {
          return m_wrapper.IsBlank;
        }
        else
          return _fBlank;
      }
    }

    public bool IsDiscViable
    {
      get
      {
        if (m_wrapper != null)
          return m_wrapper.IsDiscViable;
        else
          return true;
      }
    }

    public override MediaType SupportedMediaTypes
    {
      get
      {
        MediaType st = MediaType.None;
        // Example: Dvdr passes all three tests and yields Audio|Image|Other|Video; Cdr yields
        // Image|Other; CdAudio yields only Audio; None yields MediaType.None. The raw value 128 is
        // grouped with DvdrDualLayer.
        if ((_discFormat == DiscFormat.CdAudio) || (_discFormat == DiscFormat.Dvdr) || (_discFormat == DiscFormat.Dvdrw) ||
          (_discFormat == DiscFormat.DvdrDualLayer) || ((int)_discFormat == 128))
        {
          st |= MediaType.Audio;
        }
        if ((_discFormat == DiscFormat.Cdr) || (_discFormat == DiscFormat.Dvdr) || (_discFormat == DiscFormat.Cdrw) || (_discFormat == DiscFormat.Dvdrw))
        {
          st |= MediaType.Image;
          st |= MediaType.Other;
        }
        if ((_discFormat == DiscFormat.Dvdr) || (_discFormat == DiscFormat.Dvdrw) || (_discFormat == DiscFormat.DvdrDualLayer) || ((int)_discFormat == 128))
        {
          st |= MediaType.Video;
        }
        return st;

      }

    }

    public override StatusFormat PreferredStatusFormat
    {
      get
      {
        if ((_discFormat == DiscFormat.None) || (_discFormat == DiscFormat.CdAudio))
        {
          // CDs stored on HD (RipFile)
          return StatusFormat.TimeRemaining;
        }
        else
          return StatusFormat.SizeAsPercent;
      }
    }

    public override bool OrderIsImportant
    {
      get
      {
        // True for None, the CD formats, DvdrDualLayer and the raw value 128; false for Dvdr and
        // Dvdrw.
        return (_discFormat == DiscFormat.None) || (_discFormat == DiscFormat.CdAudio) || (_discFormat == DiscFormat.Cdr) || ((int)_discFormat == 128) || (_discFormat == DiscFormat.Cdrw) || (_discFormat == DiscFormat.DvdrDualLayer);
      }
    }

    #endregion

    public override void Cancel()
    {

      // Local state is reset before the base Cancel, so the no-wrapper fallbacks start from their
      // defaults again.
      _discFormat = DiscFormat.None;
      _fitToDisc = false;
      _fBlank = false;
      base.Cancel();
    }
  }
}
