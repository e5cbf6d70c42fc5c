/*
 * xUnit tests drive CNeroListMakerApp and CNeroDiscWriter as a host would, against the stub
 * wrapper whose disc is a folder. Each test instance gets fresh temporary media and disc folders,
 * points NERO_DISC_DIR at its disc folder, and builds lists with the File, Folder and List
 * helpers. Burn starts Launch or Repeat and records each progress value in _progress. It then
 * blocks in Completion until OnCompletion sets _done, and returns the exception the add-in
 * reported, or null on success. Disc shows what the wrapper wrote.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using MediaCenter.Nero.AddIn;
using Microsoft.MediaCenter.AddIn.DiscWriter;
using Microsoft.MediaCenter.AddIn.ListMaker;
using Xunit;

// Every test points NERO_DISC_DIR, a process-wide setting, at a disc folder of its own.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MediaCenter.Nero.AddIn.Tests
{
  public class AddInTests
  {
    /// <summary>
    /// CreateTempSubdirectory makes a new, uniquely named folder each time, so no test sees
    /// another's media or disc files.
    /// </summary>
    readonly string _media = Directory.CreateTempSubdirectory("media").FullName;
    readonly string _disc = Directory.CreateTempSubdirectory("disc").FullName;
    readonly List<float> _progress = new List<float>();
    /// <summary>
    /// Starts unset. OnCompletion sets it and Completion resets it, so a second burn in the same
    /// test waits for its own completion.
    /// </summary>
    readonly ManualResetEventSlim _done = new ManualResetEventSlim();
    CompletionEventArgs _completion;

    public AddInTests()
    {
      Environment.SetEnvironmentVariable("NERO_DISC_DIR", _disc);
    }

    /// <summary>
    /// The file holds size zero bytes, matching the ByteSize given to the item; minutes only sets
    /// the item's Duration.
    /// </summary>
    ListMakerItem File(string title, int size = 10, int minutes = 1)
    {
      string path = Path.Combine(_media, title + ".wav");
      System.IO.File.WriteAllBytes(path, new byte[size]);
      return new ListMakerItem { Filename = path, Title = title, MediaType = MediaType.Audio, ByteSize = size, Duration = TimeSpan.FromMinutes(minutes) };
    }

    static ListMakerItem Folder(params ListMakerItem[] children)
    {
      // A folder item has no Filename; only its children point at files.
      ListMakerItem folder = new ListMakerItem { Title = "folder", MediaType = MediaType.Folder };
      folder.ChildItems.AddRange(children);
      return folder;
    }

    static ListMakerList List(params ListMakerItem[] items)
    {
      ListMakerList list = new ListMakerList { ListTitle = "list" };
      list.Items.AddRange(items);
      return list;
    }

    static CNeroDiscWriter Writer(DiscFormat format)
    {
      CNeroDiscWriter writer = new CNeroDiscWriter();
      writer.SelectedFormat = format;
      return writer;
    }

    void OnCompletion(object sender, CompletionEventArgs e)
    {
      _completion = e;
      _done.Set();
    }

    Exception Completion()
    {
      // Fails the test when no completion arrives within 10 seconds, rather than hanging.
      Assert.True(_done.Wait(TimeSpan.FromSeconds(10)));
      _done.Reset();
      return _completion.Exception;
    }

    // Burns as the host does and waits for the completion; onProgress runs in each progress callback.
    Exception Burn(CNeroListMakerApp app, ListMakerList list, bool repeat = false, Action onProgress = null)
    {
      ProgressChangedEventHandler pce = (sender, e) =>
      {
        _progress.Add(e.ProgressPercentage);
        onProgress?.Invoke();
      };
      if (repeat)
        app.Repeat(list, pce, OnCompletion);
      else
        app.Launch(list, pce, OnCompletion);
      return Completion();
    }

    string[] Disc()
    {
      // Names are sorted, so the two-digit prefix the wrapper writes shows the burn order.
      return Directory.GetFiles(_disc).Select(Path.GetFileName).Order().ToArray();
    }

    [Fact]
    public void BurnWritesTracksDepthFirst()
    {
      // The list c, then a folder of b and a, is burnt depth-first as c, b, a. The wrapper numbers
      // the files 01 to 03 and reports progress after each copy as 1/3, 2/3 and 1.
      CNeroDiscWriter writer = Writer(DiscFormat.CdAudio);
      Assert.True(writer.CanProceed);
      Assert.Null(Burn(writer, List(File("c"), Folder(File("b"), File("a")))));
      Assert.Equal(new[] { 1f / 3, 2f / 3, 1f }, _progress);
      Assert.Equal(new[] { "01 c.wav", "02 b.wav", "03 a.wav" }, Disc());
    }

    /// <summary>
    /// Cases: a deleted file; 800 &lt;&lt; 20 = 838,860,800 bytes, above the 734,003,200 a Cdr disc
    /// holds, once with fitting off and once on; and a disc path that is a file. The wrapper
    /// completes with codes 11, 2 and 3 for the first three. Assert.IsType checks the exact type,
    /// so the last case must give plain ListMakerException.
    /// </summary>
    [Theory]
    [InlineData(true, 10, false, false, typeof(FileNotFoundListMakerException))]
    [InlineData(false, 800 << 20, false, false, typeof(DiscSpaceListMakerException))]
    [InlineData(false, 800 << 20, true, false, typeof(FitToDiscListMakerException))]
    [InlineData(false, 10, false, true, typeof(ListMakerException))]
    public void BurnErrorsReachTheHost(bool missing, int byteSize, bool fitToDisc, bool discIsAFile, Type expected)
    {
      if (discIsAFile)
      {
        // The wrapper's launch then throws, as it cannot write the disc.
        Directory.Delete(_disc);
        System.IO.File.WriteAllText(_disc, "not a disc");
      }
      CNeroDiscWriter writer = Writer(DiscFormat.Cdr);
      writer.FitToDisc = fitToDisc;
      ListMakerItem item = File("a");
      // Only the item's ByteSize changes; the file keeps its 10 bytes, so only the wrapper's size
      // check sees the larger value.
      item.ByteSize = byteSize;
      if (missing)
        System.IO.File.Delete(item.Filename);
      Assert.IsType(expected, Burn(writer, List(item)));
    }

    [Fact]
    public void CancelStopsTheBurnUntilCanProceedIsRead()
    {
      CNeroDiscWriter writer = Writer(DiscFormat.Dvdrw);
      ListMakerList list = List(File("a"), File("b"));
      // writer.Cancel runs in the first progress callback, after file a is copied. The wrapper
      // checks its cancel flag before file b and completes with code 17, so only one progress
      // value is recorded.
      Assert.IsType<UserAbortListMakerException>(Burn(writer, list, false, writer.Cancel));
      Assert.Single(_progress);
      // After the abort, the writer reports the same media types, order and status format as the
      // DiscFormat.None row of FormatRules.
      Assert.Equal(MediaType.None, writer.SupportedMediaTypes);
      Assert.True(writer.OrderIsImportant);
      Assert.Equal(StatusFormat.TimeRemaining, writer.PreferredStatusFormat);

      // Reading CanProceed clears the wrapper's cancel flag, so this burn copies both files and
      // _progress grows from one value to three.
      Assert.True(writer.CanProceed);
      Assert.Null(Burn(writer, list));
      Assert.Equal(3, _progress.Count);
    }

    [Fact]
    public void RepeatBurnsTheListOntoAFreshDisc()
    {
      // A plain list maker, not a disc writer, is enough for Repeat.
      CNeroListMakerApp app = new CNeroListMakerApp();
      ListMakerList list = List(File("a"));
      Assert.Null(Burn(app, list));
      // This file is left over from the first burn. Repeat must leave only the list's own file on
      // the disc.
      System.IO.File.WriteAllText(Path.Combine(_disc, "left.txt"), "from the last disc");
      Assert.Null(Burn(app, list, true));
      Assert.Equal(new[] { "01 a.wav" }, Disc());
    }

    [Fact]
    public void EraseBlanksARewritableDisc()
    {
      CNeroDiscWriter writer = Writer(DiscFormat.Cdrw);
      System.IO.File.WriteAllText(Path.Combine(_disc, "01 a.wav"), "written");
      Assert.True(writer.IsErasable);
      // Erase is expected to return false while the wrapper empties the disc folder on a thread of
      // its own; the result arrives through OnCompletion.
      Assert.False(writer.Erase(OnCompletion));
      Assert.Null(Completion());
      Assert.True(writer.IsBlank);
    }

    [Fact]
    public void TotalsFollowTheList()
    {
      CNeroDiscWriter writer = Writer(DiscFormat.CdAudio);
      ListMakerItem folder = Folder(File("b", 20, 2), File("c", 30, 3));
      writer.ItemAdded(File("a"));
      writer.ItemAdded(folder);
      // The folder counts as its two files, not as one item: 10+20+30 = 60 bytes, 3 items and
      // 1+2+3 = 6 minutes.
      Assert.Equal((60L, 3, TimeSpan.FromMinutes(6)), (writer.ByteUsed, writer.ItemUsed, writer.TimeUsed));
      writer.ItemRemoved(folder);
      // Removing the folder takes off both children, leaving only a.
      Assert.Equal((10L, 1, TimeSpan.FromMinutes(1)), (writer.ByteUsed, writer.ItemUsed, writer.TimeUsed));
      writer.RemoveAllItems();
      Assert.Equal((0L, 0, TimeSpan.Zero), (writer.ByteUsed, writer.ItemUsed, writer.TimeUsed));
      // On CdAudio the byte capacity is the wrapper's 700 MiB, and the time capacity is the
      // wrapper's 80 minutes of ticks read as a TimeSpan.
      Assert.Equal((writer.m_wrapper.ByteCapacity, TimeSpan.FromMinutes(80)), (writer.ByteCapacity, writer.TimeCapacity));
      writer.SelectedFormat = DiscFormat.Dvdr;
      Assert.Equal(writer.m_wrapper.ByteCapacity, writer.ByteCapacity);
      // 700L << 20 is the CD's 734,003,200 bytes, so a DVD-R must report more.
      Assert.True(writer.ByteCapacity > 700L << 20);
      // With no wrapper, TimeCapacity is expected to be zero rather than to throw.
      writer.m_wrapper = null;
      Assert.Equal(TimeSpan.Zero, writer.TimeCapacity);
    }

    [Fact]
    public void CdrRefusesTheHundredthItem()
    {
      CNeroDiscWriter writer = Writer(DiscFormat.Cdr);
      ListMakerItem item = File("a");
      // Ninety-nine items of 10 bytes are accepted on a Cdr.
      for (int i = 0; i < 99; i++)
        writer.ItemAdded(item);
      // The hundredth is refused even though 1,000 bytes fit easily, and the totals that follow
      // show it was not counted.
      Assert.Throws<DiscSpaceListMakerException>(() => writer.ItemAdded(item));
      Assert.Equal((990L, 99), (writer.ByteUsed, writer.ItemUsed));
    }

    /// <summary>
    /// Each row gives the selected format, then the expected supported media types, preferred
    /// status format and OrderIsImportant. (DiscFormat)128 is no defined flag and is expected to
    /// follow the DvdrDualLayer rules.
    /// </summary>
    [Theory]
    [InlineData(DiscFormat.None, MediaType.None, StatusFormat.TimeRemaining, true)]
    [InlineData(DiscFormat.CdAudio, MediaType.Audio, StatusFormat.TimeRemaining, true)]
    [InlineData(DiscFormat.Cdr, MediaType.Image | MediaType.Other, StatusFormat.SizeAsPercent, true)]
    [InlineData(DiscFormat.Cdrw, MediaType.Image | MediaType.Other, StatusFormat.SizeAsPercent, true)]
    [InlineData(DiscFormat.Dvdr, MediaType.Audio | MediaType.Video | MediaType.Image | MediaType.Other, StatusFormat.SizeAsPercent, false)]
    [InlineData(DiscFormat.Dvdrw, MediaType.Audio | MediaType.Video | MediaType.Image | MediaType.Other, StatusFormat.SizeAsPercent, false)]
    [InlineData(DiscFormat.DvdrDualLayer, MediaType.Audio | MediaType.Video, StatusFormat.SizeAsPercent, true)]
    [InlineData((DiscFormat)128, MediaType.Audio | MediaType.Video, StatusFormat.SizeAsPercent, true)]
    public void FormatRules(DiscFormat format, MediaType types, StatusFormat status, bool order)
    {
      CNeroDiscWriter writer = Writer(format);
      Assert.Equal((types, status, order), (writer.SupportedMediaTypes, writer.PreferredStatusFormat, writer.OrderIsImportant));
    }

    [Theory]
    [InlineData(typeof(CNeroListMakerApp))]
    [InlineData(typeof(CNeroDiscWriter))]
    public void BrandInfoGivesTheWrappersTitles(Type type)
    {
      // Both types are created through their parameterless constructors, as the host does; the
      // cast needs CNeroDiscWriter to derive from CNeroListMakerApp.
      CNeroListMakerApp app = (CNeroListMakerApp)Activator.CreateInstance(type);
      NeroMCEWrapper.CNeroWrapperClass w = app.m_wrapper;
      IBrandInfo bi = app.BrandInfo;
      // The arrays pair by position, so the wrapper's ViewListPage must come back as
      // ViewListPageTitle.
      Assert.Equal(
        new[] { w.PageTitle, w.MainIcon, w.StatusBarIcon, w.ViewListIcon, w.ViewListButtonTitle, w.SaveListButtonTitle, w.ViewListPage, w.CreatePageTitle },
        new[] { bi.PageTitle, bi.MainIcon, bi.StatusBarIcon, bi.ViewListIcon, bi.ViewListButtonTitle, bi.SaveListButtonTitle, bi.ViewListPageTitle, bi.CreatePageTitle });
    }
  }
}
