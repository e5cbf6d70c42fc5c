// Stand-in for the burning engine's COM wrapper and its drive (a device, which no registry
// serves): only the members the add-in calls. The disc is a folder: the path in NERO_DISC_DIR,
// else one folder under the temp directory. LastError takes the add-in's MCEErrorCode numbers.

using System;
using System.IO;
using System.Threading;
using Microsoft.MediaCenter.AddIn.DiscWriter;
using Microsoft.MediaCenter.AddIn.ListMaker;

namespace NeroMCEWrapper
{
  public struct sTrackInfo
  {
    public string FilePath;
    public string Title;
    public MediaType MediaType;
    public long ByteSize;
    public int Duration;
  }

  public class CNeroWrapperClass
  {
    const long CdBytes = 700L * 1024 * 1024;
    volatile bool m_cancel = false;

    public event Action ProgressUpdate;
    public event Action<bool> CompletionBurning;
    public event Action EraseCompletion;

    public string PageTitle { get; } = "Create a Disc";
    public string MainIcon { get; } = "disc.png";
    public string StatusBarIcon { get; } = "disc-status.png";
    public string ViewListIcon { get; } = "disc-list.png";
    public string ViewListButtonTitle { get; } = "View List";
    public string SaveListButtonTitle { get; } = "Burn";
    public string ViewListPage { get; } = "Disc Contents";
    public string CreatePageTitle { get; } = "Create a CD/DVD";

    public short SupportedFormat { get; } = (short)(DiscFormat.CdAudio | DiscFormat.Cdr | DiscFormat.Cdrw | DiscFormat.Dvdr | DiscFormat.Dvdrw | DiscFormat.DvdrDualLayer);
    public short SelectedFormat { get; set; } = (short)DiscFormat.CdAudio;
    public bool FitToDisc { get; set; }
    public bool SupportsFitToDisc { get; } = true;
    public int ProgressType { get; } = (int)Microsoft.MediaCenter.AddIn.ListMaker.ProgressType.EstimatedFullProcessDurationWithNoHeader;
    public bool Repeatable { get; } = true;
    public bool StatusAsPercentage { get; } = true;
    public long ByteUsed { get; private set; }
    public int ItemUsed { get; private set; }
    public float ProgressPercentage { get; private set; }
    public int LastError { get; private set; }

    public long ByteCapacity
    {
      get
      {
        switch ((DiscFormat)SelectedFormat)
        {
          case DiscFormat.Dvdr:
          case DiscFormat.Dvdrw:
            return 4700000000;
          case DiscFormat.DvdrDualLayer:
            return 8500000000;
          default:
            return CdBytes;
        }
      }
    }

    /// <summary>
    /// In ticks: 80 minutes on a CD; a DVD has no time limit of its own.
    /// </summary>
    public long TimeCapacity
    {
      get
      {
        return ByteCapacity == CdBytes ? TimeSpan.FromMinutes(80).Ticks : 0;
      }
    }

    public void ItemAdded(sTrackInfo track)
    {
      ByteUsed += track.ByteSize;
      ItemUsed++;
    }

    public void ItemRemoved(sTrackInfo track)
    {
      ByteUsed -= track.ByteSize;
      ItemUsed--;
    }

    public void RemoveAllItems()
    {
      ByteUsed = 0;
      ItemUsed = 0;
    }

    static string DiscFolder
    {
      get
      {
        return Environment.GetEnvironmentVariable("NERO_DISC_DIR") ?? Path.Combine(Path.GetTempPath(), "MediaCenterDisc");
      }
    }

    public bool IsBlank
    {
      get
      {
        return !Directory.Exists(DiscFolder) || Directory.GetFileSystemEntries(DiscFolder).Length == 0;
      }
    }

    public bool IsErasable
    {
      get
      {
        DiscFormat format = (DiscFormat)SelectedFormat;
        return (format == DiscFormat.Cdrw || format == DiscFormat.Dvdrw) && !IsBlank;
      }
    }

    public bool IsDiscViable
    {
      get
      {
        return IsBlank || IsErasable;
      }
    }

    /// <summary>
    /// Reading this drops a cancel request left from an earlier burn.
    /// </summary>
    public bool CanProceed
    {
      get
      {
        m_cancel = false;
        return IsDiscViable;
      }
    }

    /// <summary>
    /// Writes the tracks' files, in order, into the disc folder, then raises CompletionBurning.
    /// </summary>
    public void Launch(sTrackInfo[] tracks, string title)
    {
      ProgressPercentage = 0;
      long bytes = 0;
      foreach (sTrackInfo track in tracks)
      {
        bytes += track.ByteSize;
      }
      if (bytes > ByteCapacity)
      {
        Complete(FitToDisc ? 3 : 2);
        return;
      }
      Directory.CreateDirectory(DiscFolder);
      for (int i = 0; i < tracks.Length; i++)
      {
        if (m_cancel)
        {
          Complete(17);
          return;
        }
        if (!File.Exists(tracks[i].FilePath))
        {
          Complete(11);
          return;
        }
        string name = (i + 1).ToString("D2") + " " + tracks[i].Title + Path.GetExtension(tracks[i].FilePath);
        File.Copy(tracks[i].FilePath, Path.Combine(DiscFolder, name), true);
        ProgressPercentage = (float)(i + 1) / tracks.Length;
        ProgressUpdate?.Invoke();
      }
      Complete(0);
    }

    void Complete(int error)
    {
      LastError = error;
      CompletionBurning?.Invoke(error == 0);
    }

    public void Cancel()
    {
      m_cancel = true;
    }

    /// <summary>
    /// A fresh blank disc for the next burn.
    /// </summary>
    public void SetBurnAgain()
    {
      EmptyDisc();
    }

    public void Erase()
    {
      new Thread(() =>
      {
        EmptyDisc();
        EraseCompletion?.Invoke();
      }).Start();
    }

    static void EmptyDisc()
    {
      if (Directory.Exists(DiscFolder))
      {
        Directory.Delete(DiscFolder, true);
      }
      Directory.CreateDirectory(DiscFolder);
    }
  }
}
