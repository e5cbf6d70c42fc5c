// Stand-in for Windows Media Center's list maker API (the host program, which no registry
// serves): only what the add-in uses or implements. The host fills the items and lists.

using System;
using System.Collections.Generic;

namespace Microsoft.MediaCenter.AddIn.ListMaker
{
  [Flags]
  public enum MediaType
  {
    None = 0,
    Audio = 1,
    Video = 2,
    Image = 4,
    Other = 8,
    Folder = 16
  }

  public enum ProgressType
  {
    EstimatedFullProcessDurationWithNoHeader
  }

  public enum StatusFormat
  {
    SizeAsPercent,
    TimeRemaining
  }

  public interface IBrandInfo
  {
    string PageTitle { get; }
    string MainIcon { get; }
    string StatusBarIcon { get; }
    string ViewListIcon { get; }
    string ViewListButtonTitle { get; }
    string SaveListButtonTitle { get; }
    string ViewListPageTitle { get; }
    string CreatePageTitle { get; }
  }

  public class ListMakerItem
  {
    public string Filename { get; set; }
    public string Title { get; set; }
    public MediaType MediaType { get; set; }
    public long ByteSize { get; set; }
    public TimeSpan Duration { get; set; }
    public List<ListMakerItem> ChildItems { get; } = new List<ListMakerItem>();
  }

  public class ListMakerList
  {
    public List<ListMakerItem> Items { get; } = new List<ListMakerItem>();
    public string ListTitle { get; set; }

    /// <summary>
    /// The number of non-folder leaves below the list, folders walked depth-first.
    /// </summary>
    public int DeepCount
    {
      get
      {
        return CountLeaves(Items);
      }
    }

    static int CountLeaves(List<ListMakerItem> items)
    {
      int count = 0;
      foreach (ListMakerItem item in items)
      {
        count += item.MediaType == MediaType.Folder ? CountLeaves(item.ChildItems) : 1;
      }
      return count;
    }
  }

  public class ProgressChangedEventArgs : EventArgs
  {
    public ProgressChangedEventArgs(float progressPercentage, TimeSpan timeRemaining, ProgressType progressType)
    {
      ProgressPercentage = progressPercentage;
      TimeRemaining = timeRemaining;
      ProgressType = progressType;
    }
    public float ProgressPercentage { get; }
    public TimeSpan TimeRemaining { get; }
    public ProgressType ProgressType { get; }
  }

  public class CompletionEventArgs : EventArgs
  {
    public CompletionEventArgs()
    {
    }
    public CompletionEventArgs(Exception exception)
    {
      Exception = exception;
    }
    public Exception Exception { get; }
  }

  public delegate void ProgressChangedEventHandler(object sender, ProgressChangedEventArgs e);
  public delegate void CompletionEventHandler(object sender, CompletionEventArgs e);

  public interface ListMakerApp
  {
    long ByteUsed { get; }
    float ProgressPercentage { get; }
    int ItemUsed { get; }
    void Launch(ListMakerList lml, ProgressChangedEventHandler pce, CompletionEventHandler ce);
    void Repeat(ListMakerList lml, ProgressChangedEventHandler pce, CompletionEventHandler ce);
    void Cancel();
    bool Repeatable { get; }
    bool StatusAsPercentage { get; }
    TimeSpan TimeUsed { get; }
    bool CanProceed { get; }
    IBrandInfo BrandInfo { get; }
    ProgressType ProgressType { get; }
    TimeSpan TimeRemaining { get; }
    void RemoveAllItems();
    StatusFormat PreferredStatusFormat { get; }
    void ItemRemoved(ListMakerItem item);
    int ItemCapacity { get; }
    bool StatusIsRemaining { get; }
    bool OrderIsImportant { get; }
    MediaType SupportedMediaTypes { get; }
    void ItemAdded(ListMakerItem item);
    TimeSpan TimeCapacity { get; }
    long ByteCapacity { get; }
  }

  public class ListMakerException : Exception
  {
  }
  public class AppendNotSupportedListMakerException : ListMakerException
  {
  }
  public class DiscSpaceListMakerException : ListMakerException
  {
  }
  public class FitToDiscListMakerException : ListMakerException
  {
  }
  public class NoMediaListMakerException : ListMakerException
  {
  }
  public class WrongMediaTypeListMakerException : ListMakerException
  {
  }
  public class CGMSNoRightsListMakerException : ListMakerException
  {
  }
  public class DeviceInUseListMakerException : ListMakerException
  {
  }
  public class DRMNoRightsListMakerException : ListMakerException
  {
  }
  public class FileAlreadyExistsListMakerException : ListMakerException
  {
  }
  public class FileCorruptListMakerException : ListMakerException
  {
  }
  public class FileNotFoundListMakerException : ListMakerException
  {
  }
  public class InstallationListMakerException : ListMakerException
  {
  }
  public class NoDeviceListMakerException : ListMakerException
  {
  }
  public class NotEnoughDiskForStashListMakerException : ListMakerException
  {
  }
  public class UnSupportedFileListMakerException : ListMakerException
  {
  }
  public class UserAbortListMakerException : ListMakerException
  {
  }
}
