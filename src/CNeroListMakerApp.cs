// CNeroListMakerApp.cs


using Microsoft.Win32;
using System;
using System.Collections;
using Microsoft.MediaCenter.AddIn.ListMaker;
using System.Threading;
using System.Runtime.InteropServices;
using Microsoft.MediaCenter.AddIn.DiscWriter;

namespace MediaCenter.Nero.AddIn
{
  /// <summary>
  /// Supplies list-maker branding strings by reading them from the parent's m_wrapper on each
  /// access, so once Uninitialize nulls the wrapper every getter returns null.
  /// </summary>
  public class CNeroLMBrandInfo : MarshalByRefObject, IBrandInfo
  {
    private CNeroListMakerApp m_parent;
    #region IBrandInfo Members

    public CNeroLMBrandInfo(CNeroListMakerApp parent)
    {
      m_parent = parent;
    }
    public string PageTitle
    {
      get
      {
        if (m_parent.m_wrapper == null) return null;
        return m_parent.m_wrapper.PageTitle;
      }
    }

    public string MainIcon
    {
      get
      {
        if (m_parent.m_wrapper == null)
          return null;
        return m_parent.m_wrapper.MainIcon;
      }
    }

    public string StatusBarIcon
    {
      get
      {
        if (m_parent.m_wrapper == null)
          return null;
        return m_parent.m_wrapper.StatusBarIcon;
      }
    }

    public string ViewListIcon
    {
      get
      {
        if (m_parent.m_wrapper == null)
          return null;
        return m_parent.m_wrapper.ViewListIcon;
      }
    }

    public string ViewListButtonTitle
    {
      get
      {
        if (m_parent.m_wrapper == null)
          return null;
        return m_parent.m_wrapper.ViewListButtonTitle;
      }
    }

    public string SaveListButtonTitle
    {
      get
      {
        if (m_parent.m_wrapper == null)
          return null;
        return m_parent.m_wrapper.SaveListButtonTitle;
      }
    }

    public string ViewListPageTitle
    {
      get
      {
        if (m_parent.m_wrapper == null)
          return null;
        // The wrapper's ViewListPage supplies this title.
        return m_parent.m_wrapper.ViewListPage;
      }
    }

    public string CreatePageTitle
    {
      get
      {
        if (m_parent.m_wrapper == null)
          return null;
        return m_parent.m_wrapper.CreatePageTitle;
      }
    }

    #endregion
  }
  /// <summary>
  /// Same getters as CNeroLMBrandInfo, reading the parent's wrapper on each call and returning null
  /// without it; CNeroDiscWriter hands out an instance of this type as its BrandInfo.
  /// </summary>
  public class CNeroCDBrandInfo : MarshalByRefObject, IBrandInfo
  {
    CNeroListMakerApp m_parent;
    public CNeroCDBrandInfo(CNeroListMakerApp parent)
    {
      m_parent = parent;
    }
    #region IBrandInfo Members

    public string PageTitle
    {
      get
      {
        if (m_parent.m_wrapper == null)
          return null;
        return m_parent.m_wrapper.PageTitle;
      }
    }

    public string MainIcon
    {
      get
      {
        if (m_parent.m_wrapper == null)
          return null;
        return m_parent.m_wrapper.MainIcon;
      }
    }

    public string StatusBarIcon
    {
      get
      {
        if (m_parent.m_wrapper == null)
          return null;
        return m_parent.m_wrapper.StatusBarIcon;
      }
    }

    public string ViewListIcon
    {
      get
      {
        if (m_parent.m_wrapper == null)
          return null;
        return m_parent.m_wrapper.ViewListIcon;
      }
    }

    public string ViewListButtonTitle
    {
      get
      {
        if (m_parent.m_wrapper == null)
          return null;
        return m_parent.m_wrapper.ViewListButtonTitle;
      }
    }

    public string SaveListButtonTitle
    {
      get
      {
        if (m_parent.m_wrapper == null)
          return null;
        return m_parent.m_wrapper.SaveListButtonTitle;
      }
    }

    public string ViewListPageTitle
    {
      get
      {
        if (m_parent.m_wrapper == null)
          return null;
        return m_parent.m_wrapper.ViewListPage;
      }
    }

    public string CreatePageTitle
    {
      get
      {
        if (m_parent.m_wrapper == null)
          return null;
        return m_parent.m_wrapper.CreatePageTitle;
      }
    }

    #endregion
  }

  public partial class CNeroListMakerApp:
    MarshalByRefObject,
    Microsoft.MediaCenter.AddIn.IAddInModule,
    Microsoft.MediaCenter.AddIn.ListMaker.ListMakerApp
  {
    #region private fields
    CNeroLMBrandInfo _bi = null;
    #endregion
    #region IAddInModule Members
    /// <summary>
    /// The supplied dictionaries are not read; nothing is set up here.
    /// </summary>
    public void Initialize(System.Collections.IDictionary dictAppInfo, System.Collections.IDictionary dictEntryPoint)
    {
    }

    /// <summary>
    /// Releases the COM wrapper and nulls the field, after which members fall back to their local
    /// fields or fixed defaults.
    /// </summary>
    public void Uninitialize()
    {
      _bFinish = true;
      if (m_wrapper != null)
      {
        // Release comes before clearing the field, since afterwards no reference would be left to
        // release.
        Marshal.ReleaseComObject(m_wrapper);
        m_wrapper = null;
      }
    }

    #endregion

    #region ListMakerApp Members

    /// <summary>
    /// With a wrapper, the wrapper's own count is used; otherwise the running total kept by
    /// ItemAdded, ItemRemoved and RemoveAllItems is returned.
    /// </summary>
    public virtual long ByteUsed
    {
      get
      {
        if (m_wrapper != null)
        {
          return m_wrapper.ByteUsed;
        }
        else
          return _byteUsed;
      }
    }

    public virtual float ProgressPercentage
    {
      get
      {
        if (m_wrapper != null)
        {
          return m_wrapper.ProgressPercentage;
        }
        else
          return _progressPercentage;
      }
    }

    public virtual int ItemUsed
    {
      get
      {
        if (m_wrapper != null)
        {
          return m_wrapper.ItemUsed;
        }
        else
          return _itemUsed;
      }
    }

    /// <summary>
    /// Zeroing _progressPercentage reopens the at-most-1 gate in OnProgressUpdateCallback;
    /// SetBurnAgain is called before Launch runs the list again with the new handlers.
    /// </summary>
    public virtual void Repeat(ListMakerList lml, ProgressChangedEventHandler pce, CompletionEventHandler ce)
    {
      _progressPercentage = 0;
      if (m_wrapper != null)
      {
        m_wrapper.SetBurnAgain();
      }
      Launch(lml, pce, ce);
    }

    public virtual bool Repeatable
    {
      get
      {
        if (m_wrapper != null)
          return m_wrapper.Repeatable;
        else
          return true;
      }
    }

    public virtual bool StatusAsPercentage
    {
      get
      {
        if (m_wrapper != null)
          return m_wrapper.StatusAsPercentage;
        else
          return false;
      }
    }

    /// <summary>
    /// Always the local total, even with a wrapper; ItemAdded and ItemRemoved keep _timeUsed
    /// current in both modes.
    /// </summary>
    public virtual TimeSpan TimeUsed
    {
      get
      {
        return _timeUsed;
      }
    }

    public virtual bool CanProceed
    {
      get
      {
        // Reading this property clears _fCancel as a side effect, which lets
        // OnProgressUpdateCallback forward progress again.
        _fCancel = false;
        if (m_wrapper != null)
          return m_wrapper.CanProceed;
        else
          return true;
      }
    }

    /// <summary>
    /// Returns _bi; CNeroDiscWriter overrides this to return its CNeroCDBrandInfo instead.
    /// </summary>
    public virtual IBrandInfo BrandInfo
    {
      get
      {
        return _bi;
      }
    }

/// <summary>
/// Public so both brand-info classes can read it; null means there is no wrapper, and the members
/// here test for that before use.
/// </summary>
public NeroMCEWrapper.CNeroWrapperClass m_wrapper = null;
    /// <summary>
    /// These fields are the answers given while m_wrapper is null; the three Used totals are also
    /// kept up to date while a wrapper exists.
    /// </summary>
    long _byteCap = 0;
    long _byteUsed = 0;
    TimeSpan _timeCap = new TimeSpan(0);
    TimeSpan _timeUsed = new TimeSpan(0);
    int _itemCap = 0;
    int _itemUsed = 0;
    float _progressPercentage = 0;
    TimeSpan _timeRemaining = new TimeSpan(0);

    public virtual ProgressType ProgressType
    {
      get
      {
        if (m_wrapper != null)
        {
          return (ProgressType)m_wrapper.ProgressType;
        }
        else
          return ProgressType.EstimatedFullProcessDurationWithNoHeader;
      }
    }

    /// <summary>
    /// Always the local field; the wrapper is not consulted.
    /// </summary>
    public virtual TimeSpan TimeRemaining
    {
      get
      {
        return _timeRemaining;
      }
    }

    /// <summary>
    /// The local totals are reset in both modes, and the wrapper, if present, is told to drop its
    /// list as well.
    /// </summary>
    public virtual void RemoveAllItems()
    {
      _byteUsed = 0;
      _timeUsed = new TimeSpan(0);
      _itemUsed = 0;
      if (m_wrapper != null)
      {
        m_wrapper.RemoveAllItems();
      }
    }
    /// <summary>
    /// Flattens a folder depth-first into targetList, writing one slot per non-folder descendant
    /// from iStartIndex on and returning the next free index; folders take no slot. Example: a
    /// folder holding a file and a subfolder with two files, entered at index 3, fills 3, 4 and 5
    /// and returns 6.
    /// </summary>
    private int AddSubFolder(NeroMCEWrapper.sTrackInfo[] targetList, int iStartIndex, ListMakerItem item)
    {
      foreach (ListMakerItem subItem in item.ChildItems)
      {
        if (subItem.MediaType == MediaType.Folder)
        {
          iStartIndex = AddSubFolder(targetList, iStartIndex, subItem);
        }
        else
        {
          // sTrackInfo is a value type, so the array slot is written in place.
          targetList[iStartIndex].FilePath = subItem.Filename;
          targetList[iStartIndex].Title = subItem.Title;
          targetList[iStartIndex].MediaType = subItem.MediaType;
          targetList[iStartIndex].ByteSize = subItem.ByteSize;
          // Whole seconds from the hour, minute and second parts: 1 h 2 min 5.7 s gives 5 + 120 +
          // 3600 = 3725, and the fraction is dropped.
          targetList[iStartIndex].Duration = (subItem.Duration.Seconds + (subItem.Duration.Minutes * 60) + (subItem.Duration.Hours * 3600));
          iStartIndex++;
        }
      }
      return iStartIndex;
    }
    /// <summary>
    /// Builds a flat track array from _lml, with top-level items and folder contents in list order,
    /// then hands it with the list title to the wrapper's Launch.
    /// </summary>
    void ProcessList()
    {
      int iStartIndex = 0;
      // One slot is written per non-folder item, so DeepCount must be at least that many or the
      // indexing throws IndexOutOfRangeException; any extra slots keep their default values.
      NeroMCEWrapper.sTrackInfo[] burnlist = new NeroMCEWrapper.sTrackInfo[_lml.DeepCount];
      foreach (ListMakerItem item in _lml.Items)
      {
        if (item.MediaType == MediaType.Folder)
        {
          iStartIndex = AddSubFolder(burnlist, iStartIndex, item);
        }
        else
        {
          burnlist[iStartIndex].FilePath = item.Filename;
          burnlist[iStartIndex].Title = item.Title;
          burnlist[iStartIndex].MediaType = item.MediaType;
          burnlist[iStartIndex].ByteSize = item.ByteSize;
          burnlist[iStartIndex].Duration = (item.Duration.Seconds + (item.Duration.Minutes * 60) + (item.Duration.Hours * 3600));
          iStartIndex++;
        }
      }

      // An exception from the launch is reported through the completion handler as a general error.
      try
      {
        // With no wrapper, nothing is launched and no completion is raised from here.
        if (m_wrapper != null)
          m_wrapper.Launch(burnlist, _lml.ListTitle);
      }
      catch (Exception)
      {
        if (_ce != null)
          _ce(null, new CompletionEventArgs(new ListMakerException()));
      }
    }

    #region Common Callbacks from Nero wrapper
    /// <summary>
    /// Progress is forwarded only while the local _progressPercentage is at most 1 and no cancel is
    /// flagged; the event carries the ProgressPercentage property, which is the wrapper's value
    /// when one exists.
    /// </summary>
    void OnProgressUpdateCallback()
    {
      if (_progressPercentage <= 1 && !_fCancel)
      {
        if (_pce != null)
          _pce(null, new ProgressChangedEventArgs(ProgressPercentage, TimeRemaining, ProgressType));
      }
    }
    /// <summary>
    /// Turns the burn result into CompletionEventArgs: success gives plain args, a missing wrapper
    /// gives InstallationListMakerException, and otherwise the wrapper's LastError picks the
    /// exception. Example: LastError 4 casts to ECNoMedia and yields NoMediaListMakerException.
    /// </summary>
    void OnCompletionBurningCallback(bool success)
    {
      CompletionEventArgs cea;
      if (success)
      {

        cea = new CompletionEventArgs();
      }
      else if (m_wrapper == null)
      { //we've been terminated
        cea = new CompletionEventArgs(new InstallationListMakerException());
      }
      else
      {
        switch ((MCEErrorCode)m_wrapper.LastError)
        {
          // A failure reported with LastError 0 still completes without an exception.
          case MCEErrorCode.ECNOERROR:
            cea = new CompletionEventArgs();
            break;

          case MCEErrorCode.ECAppendNotSupported:
            cea = new CompletionEventArgs(new AppendNotSupportedListMakerException());
            break;

          case MCEErrorCode.ECDiscSpace:
            cea = new CompletionEventArgs(new DiscSpaceListMakerException());
            break;

          case MCEErrorCode.ECFitToDisc:
            cea = new CompletionEventArgs(new FitToDiscListMakerException());
            break;

          case MCEErrorCode.ECNoMedia:
            cea = new CompletionEventArgs(new NoMediaListMakerException());
            break;

          case MCEErrorCode.ECWrongMediaType:
            cea = new CompletionEventArgs(new WrongMediaTypeListMakerException());
            break;

          case MCEErrorCode.ECCGMSNoRights:
            cea = new CompletionEventArgs(new CGMSNoRightsListMakerException());
            break;

          case MCEErrorCode.ECDeviceInUse:
            cea = new CompletionEventArgs(new DeviceInUseListMakerException());
            break;

          case MCEErrorCode.ECDRMNoRights:
            cea = new CompletionEventArgs(new DRMNoRightsListMakerException());
            break;

          case MCEErrorCode.ECFileAlreadyExists:
            cea = new CompletionEventArgs(new FileAlreadyExistsListMakerException());
            break;

          case MCEErrorCode.ECFileCorrupt:
            cea = new CompletionEventArgs(new FileCorruptListMakerException());
            break;

          case MCEErrorCode.ECFileNotFound:
            cea = new CompletionEventArgs(new FileNotFoundListMakerException());
            break;

          case MCEErrorCode.ECInstallation:
            cea = new CompletionEventArgs(new InstallationListMakerException());
            break;

          case MCEErrorCode.ECGeneralError:
            cea = new CompletionEventArgs(new ListMakerException());
            break;

          case MCEErrorCode.ECNoDevice:
            cea = new CompletionEventArgs(new NoDeviceListMakerException());
            break;

          case MCEErrorCode.ECNotEnoughDiskForStash:
            cea = new CompletionEventArgs(new NotEnoughDiskForStashListMakerException());
            break;

          case MCEErrorCode.ECUnSupportedFile:
            cea = new CompletionEventArgs(new UnSupportedFileListMakerException());
            break;

          case MCEErrorCode.ECUserAbort:
            cea = new CompletionEventArgs(new UserAbortListMakerException());
            break;

          // Any code outside 0 to 17 gets the generic ListMakerException, the same as
          // ECGeneralError.
          default:
            // Unexpected exception occurs.
            cea = new CompletionEventArgs(new ListMakerException());
            break;
        }
      }
      // The sender is always null, and with no handler stored the result is dropped.
      if (_ce != null)
        _ce(null, cea);
    }
    /// <summary>
    /// Reports success regardless of source and e.
    /// </summary>
    void OnCompletionEvent(object source, EventArgs e)
    {
      if (_ce != null)
        _ce(null, new CompletionEventArgs());
    }
    #endregion

    bool _bFinish = false;
    /// <summary>
    /// Cleared by the CanProceed getter and checked by OnProgressUpdateCallback to suppress
    /// progress events.
    /// </summary>
    bool _fCancel = false;
    /// <summary>
    /// These numbers are the codes the wrapper's LastError reports; OnCompletionBurningCallback
    /// casts LastError straight to this type, so the two must stay in step.
    /// </summary>
    enum MCEErrorCode
    {
      ECNOERROR	= 0,
      ECAppendNotSupported	=1,
      ECDiscSpace	=2,
      ECFitToDisc	=3,
      ECNoMedia	=4,
      ECWrongMediaType	=5,
      ECCGMSNoRights	=6,
      ECDeviceInUse	=7,
      ECDRMNoRights	=8,
      ECFileAlreadyExists	=9,
      ECFileCorrupt	=10,
      ECFileNotFound	=11,
      ECInstallation	=12,
      ECGeneralError	=13,
      ECNoDevice	=14,
      ECNotEnoughDiskForStash	=15,
      ECUnSupportedFile	=16,
      ECUserAbort	=17
    }

    /// <summary>
    /// Default answer; CNeroDiscWriter overrides it to report time remaining for None and CdAudio.
    /// </summary>
    public virtual StatusFormat PreferredStatusFormat
    {
      get
      {
        return StatusFormat.SizeAsPercent;
      }
    }

    /// <summary>
    /// The list and handlers used by ProcessList and the wrapper callbacks; _ce receives the launch
    /// and burn completion results.
    /// </summary>
    ListMakerList _lml;
    ProgressChangedEventHandler _pce;
    CompletionEventHandler _ce;

    Thread _thread = null;

    /// <summary>
    /// Walks a folder depth-first, subtracting each non-folder descendant's bytes, duration and
    /// count and passing each one to the wrapper; nested folders count only through their contents.
    /// </summary>
    void RemoveSubFolderItems(ListMakerItem item)
    {
      foreach (ListMakerItem subItem in item.ChildItems)
      {
        if (subItem.MediaType == MediaType.Folder)
        {
          RemoveSubFolderItems(subItem);
        }
        else
        {
          _byteUsed -= subItem.ByteSize;
          _timeUsed = _timeUsed.Subtract(subItem.Duration);
          _itemUsed--;
          if (m_wrapper != null)
          {
            NeroMCEWrapper.sTrackInfo track;
            track.FilePath = subItem.Filename;
            track.Title = subItem.Title;
            track.MediaType = subItem.MediaType;
            track.ByteSize = subItem.ByteSize;
            track.Duration = (subItem.Duration.Seconds + (subItem.Duration.Minutes * 60) + (subItem.Duration.Hours * 3600));
            m_wrapper.ItemRemoved(track);
          }
        }
      }

    }
    /// <summary>
    /// While the wrapper exists a folder's totals are its leaves', subtracted by
    /// RemoveSubFolderItems; without it just the folder entry is subtracted.
    /// </summary>
    public virtual void ItemRemoved(ListMakerItem item)
    {
      // Example: removing a folder that holds files of 100 and 200 bytes lowers _byteUsed by 300
      // and _itemUsed by 2 with a wrapper, but by the folder's own ByteSize and by 1 without one.
      if (m_wrapper == null || item.MediaType != MediaType.Folder)
      {
        _byteUsed -= item.ByteSize;
        _timeUsed = _timeUsed.Subtract(item.Duration);
        _itemUsed--;
      }
      if (m_wrapper != null)
      {
        if (item.MediaType == MediaType.Folder)
        {
          RemoveSubFolderItems(item);
        }
        else
        {
          NeroMCEWrapper.sTrackInfo track;
          track.FilePath = item.Filename;
          track.Title = item.Title;
          track.MediaType = item.MediaType;
          track.ByteSize = item.ByteSize;
          track.Duration = (item.Duration.Seconds + (item.Duration.Minutes * 60) + (item.Duration.Hours * 3600));
          m_wrapper.ItemRemoved(track);
        }
      }
    }

    /// <summary>
    /// Always the local _itemCap; the wrapper is not asked.
    /// </summary>
    public virtual int ItemCapacity
    {
      get
      {
        return _itemCap;
      }
    }

    public virtual bool StatusIsRemaining
    {
      get
      {
        return true;
      }
    }

    public virtual bool OrderIsImportant
    {
      get
      {
        return true;
      }
    }

    /// <summary>
    /// Default of all four content types; CNeroDiscWriter narrows this according to the selected
    /// format.
    /// </summary>
    public virtual MediaType SupportedMediaTypes
    {
      get
      {
        return MediaType.Audio | MediaType.Video | MediaType.Image | MediaType.Other;
      }
    }
    /// <summary>
    /// Mirror of RemoveSubFolderItems: adds each non-folder descendant's bytes, duration and count
    /// and passes each one to the wrapper's ItemAdded.
    /// </summary>
    void AddSubFolderItems(ListMakerItem item)
    {
      foreach (ListMakerItem subItem in item.ChildItems)
      {
        if (subItem.MediaType == MediaType.Folder)
        {
          AddSubFolderItems(subItem);
        }
        else
        {
          _byteUsed += subItem.ByteSize;
          _timeUsed = _timeUsed.Add(subItem.Duration);
          _itemUsed++;
          if (m_wrapper != null)
          {
            NeroMCEWrapper.sTrackInfo track;
            track.FilePath = subItem.Filename;
            track.Title = subItem.Title;
            track.MediaType = subItem.MediaType;
            track.ByteSize = subItem.ByteSize;
            track.Duration = (subItem.Duration.Seconds + (subItem.Duration.Minutes * 60) + (subItem.Duration.Hours * 3600));
            m_wrapper.ItemAdded(track);
          }
        }
      }
    }
    public virtual void ItemAdded(ListMakerItem item)
    {
			if (m_wrapper != null)
			{
				// When the wrapper's selected format is CD-R or CD-RW, the list is capped: once 99
				// items are counted, the next add throws DiscSpaceListMakerException before any
				// total changes. The test runs once per call against the count before this item,
				// so a folder is checked as a single add.
				DiscFormat df = (DiscFormat)m_wrapper.SelectedFormat;
				if( (df == DiscFormat.Cdr)  ||  (df == DiscFormat.Cdrw)  )
					if (_itemUsed >= 99)
					{
						throw new DiscSpaceListMakerException();
					}
				}
      // While the wrapper exists a folder's totals are its leaves', added by AddSubFolderItems,
      // mirroring ItemRemoved.
      if (m_wrapper == null || item.MediaType != MediaType.Folder)
      {
        _byteUsed += item.ByteSize;
        _timeUsed = _timeUsed.Add(item.Duration);
        _itemUsed++;
      }
      if (m_wrapper != null)
      {

        if (item.MediaType == MediaType.Folder)
        {
          AddSubFolderItems(item);
        }
        else
        {
          NeroMCEWrapper.sTrackInfo track;
          track.FilePath = item.Filename;
          track.Title = item.Title;
          track.MediaType = item.MediaType;
          track.ByteSize = item.ByteSize;
          track.Duration = (item.Duration.Seconds + (item.Duration.Minutes * 60) + (item.Duration.Hours * 3600));
          m_wrapper.ItemAdded(track);
        }
      }
    }

    /// <summary>
    /// The wrapper's value is taken as a tick count, since TimeSpan(long) reads 100-nanosecond
    /// ticks.
    /// </summary>
    public virtual TimeSpan TimeCapacity
    {
      get
      {
        if (m_wrapper != null)
        {
          return new TimeSpan(m_wrapper.TimeCapacity);
        }
        else
          return _timeCap;
      }
    }

    public virtual long ByteCapacity
    {
      get
      {
        if (m_wrapper != null)
        {
          return m_wrapper.ByteCapacity;
        }
        else
          return _byteCap;
      }
    }

    #endregion
  }
}
