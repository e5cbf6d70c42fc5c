// Does Windows Media Center's part, as the host that loads and drives the add-in: creates the
// add-in class named by the first argument, as Media Center creates a registered add-in, then
// carries out the user's steps read from standard input, one a line.

using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.MediaCenter.AddIn;
using Microsoft.MediaCenter.AddIn.DiscWriter;
using Microsoft.MediaCenter.AddIn.ListMaker;

namespace MediaCenterHost
{
  class Program
  {
    /// <summary>
    /// Set while no burn or erase is running. It starts set, is reset just before Launch, Repeat or
    /// Erase, and OnCompletion sets it again, so "wait" and the end of input block only while a job
    /// is under way.
    /// </summary>
    static readonly ManualResetEventSlim _idle = new ManualResetEventSlim(true);
    static readonly ListMakerList _list = new ListMakerList();
    static ListMakerApp _app;
    static DiscWriter _writer;

    static int Main(string[] args)
    {
      // With no argument the host loads CNeroDiscWriter. Passing true to GetType makes a name the
      // assembly lacks throw instead of giving null, which ends the program before Initialize.
      string name = args.Length > 0 ? args[0] : "CNeroDiscWriter";
      Type type = Assembly.Load("MediaCenter.Nero.AddIn").GetType("MediaCenter.Nero.AddIn." + name, true);
      object addIn = Activator.CreateInstance(type);
      // Both casts must succeed or the program ends here. The add-in need not be a DiscWriter:
      // then _writer stays null, and IsDiscWriter refuses the format, fit and erase steps.
      IAddInModule module = (IAddInModule)addIn;
      _app = (ListMakerApp)addIn;
      _writer = addIn as DiscWriter;
      // Both dictionaries passed to Initialize are empty, so no app info or entry point reaches
      // the add-in.
      module.Initialize(new Hashtable(), new Hashtable());
      Console.WriteLine("page: " + _app.BrandInfo.PageTitle);
      string line;
      while ((line = Console.ReadLine()) != null)
      {
        // Only the first space splits, so the argument may hold spaces: "add my music/a b.wav
        // 00:03:20" gives step "add" and argument "my music/a b.wav 00:03:20". An empty line gives
        // step "", which falls to the default case.
        string[] words = line.Trim().Split(' ', 2);
        try
        {
          // A step that throws, such as one with an unknown format name or a missing file, is
          // reported by its exception type, and the loop reads the next line.
          Step(words[0], words.Length > 1 ? words[1].Trim() : "");
        }
        catch (Exception e)
        {
          Console.WriteLine("refused: " + e.GetType().Name);
        }
      }
      // Once input ends, this waits for a burn or erase still running, so Uninitialize is not
      // called before that job's completion arrives.
      _idle.Wait();
      try
      {
        module.Uninitialize();
      }
      catch (Exception e)
      {
        Console.WriteLine("uninitialize refused: " + e.GetType().Name + ": " + e.Message);
      }
      return 0;
    }

    static void Step(string step, string arg)
    {
      // These three steps need a DiscWriter; for any other add-in IsDiscWriter prints a refusal
      // and the step does nothing.
      if ((step == "format" || step == "fit" || step == "erase") && !IsDiscWriter())
      {
        return;
      }
      ListMakerItem item;
      switch (step)
      {
        case "format":
          // Case is ignored, so "cdr" selects Cdr. A name that is no DiscFormat member throws and
          // is reported as refused.
          _writer.SelectedFormat = Enum.Parse<DiscFormat>(arg, true);
          break;
        case "fit":
          // Any argument other than "on", including none, turns fitting off.
          _writer.FitToDisc = arg == "on";
          break;
        case "add":
          // The last word is taken as a duration only if TimeSpan parses it. "a b.wav 00:03:20"
          // gives path "a b.wav" and 3 min 20 s. For "a b.wav", the word "b.wav" fails to parse,
          // so the whole argument stays the path and the duration is zero, since TryParse leaves
          // zero on failure.
          int space = arg.LastIndexOf(' ');
          TimeSpan duration = TimeSpan.Zero;
          if (space > 0 && TimeSpan.TryParse(arg.Substring(space + 1), out duration))
          {
            arg = arg.Substring(0, space);
          }
          item = Item(arg);
          item.Duration = duration;
          // The add-in is told before the item joins the list, so if ItemAdded throws, the item is
          // never added to _list.
          _app.ItemAdded(item);
          _list.Items.Add(item);
          break;
        case "remove":
          // Paths go through the same normalisation Item uses, so "music/" matches a folder added
          // as "music". Find gives only the first match, or null when none matches, and that null
          // is still passed to ItemRemoved.
          string full = FullPath(arg);
          item = _list.Items.Find(i => i.Filename == full);
          _app.ItemRemoved(item);
          _list.Items.Remove(item);
          break;
        case "clear":
          _app.RemoveAllItems();
          _list.Items.Clear();
          break;
        case "status":
          Status();
          break;
        case "burn":
        case "repeat":
          // The argument becomes the list title, empty when none was given.
          _list.ListTitle = arg;
          // CanProceed is only printed; the burn is launched whatever it returns.
          Console.WriteLine("can proceed: " + _app.CanProceed);
          // Reset before starting, so a "wait" or the end of input that comes right after blocks
          // until OnCompletion.
          _idle.Reset();
          if (step == "burn")
            _app.Launch(_list, OnProgress, OnCompletion);
          else
            _app.Repeat(_list, OnProgress, OnCompletion);
          break;
        case "cancel":
          _app.Cancel();
          break;
        case "erase":
          _idle.Reset();
          // Erase's return value is printed as is. The outcome of the erase itself arrives through
          // OnCompletion, which sets _idle again.
          Console.WriteLine("erase returned " + _writer.Erase(OnCompletion));
          break;
        case "wait":
          // Returns at once when nothing is running, since _idle is then set.
          _idle.Wait();
          break;
        default:
          Console.WriteLine("unknown step: " + step);
          break;
      }
    }

    static bool IsDiscWriter()
    {
      if (_writer == null)
      {
        Console.WriteLine(_app.GetType().Name + " is no disc writer");
      }
      return _writer != null;
    }

    static string FullPath(string path)
    {
      // GetFullPath resolves a relative path against the current directory. Trimming a trailing
      // separator makes "music/" and "music" give one string, which "remove" relies on.
      return Path.TrimEndingDirectorySeparator(Path.GetFullPath(path));
    }

    /// <summary>
    /// A file, or a folder given as a Folder item whose children are its files.
    /// </summary>
    static ListMakerItem Item(string path)
    {
      // For a folder, only its direct files become children, sorted and each built by this same
      // method. Subfolders are left out, and the folder item keeps ByteSize and Duration at zero.
      string full = FullPath(path);
      ListMakerItem item = new ListMakerItem { Filename = full, Title = Path.GetFileNameWithoutExtension(full) };
      if (Directory.Exists(full))
      {
        item.MediaType = MediaType.Folder;
        foreach (string file in Directory.GetFiles(full).Order())
        {
          item.ChildItems.Add(Item(file));
        }
      }
      else
      {
        // Lowercasing lets ".MP3" count as audio. Any extension not listed, or none at all, gives
        // Other.
        item.MediaType = TypeOf(Path.GetExtension(full).ToLowerInvariant());
        // FileInfo.Length throws FileNotFoundException for a path that is neither a file nor a
        // folder, so adding a missing file is refused before the add-in hears of it.
        item.ByteSize = new FileInfo(full).Length;
      }
      return item;
    }

    static MediaType TypeOf(string extension)
    {
      switch (extension)
      {
        case ".mp3": case ".wma": case ".wav":
          return MediaType.Audio;
        case ".wmv": case ".avi": case ".mpg": case ".mp4": case ".dvr-ms":
          return MediaType.Video;
        case ".jpg": case ".png": case ".gif": case ".bmp":
          return MediaType.Image;
        default:
          return MediaType.Other;
      }
    }

    static void Status()
    {
      Console.WriteLine("media types: " + _app.SupportedMediaTypes + "; status format: " + _app.PreferredStatusFormat + "; order is important: " + _app.OrderIsImportant);
      Console.WriteLine("bytes: " + _app.ByteUsed + " of " + _app.ByteCapacity + "; items: " + _app.ItemUsed + " of " + _app.ItemCapacity + "; time: " + _app.TimeUsed + " of " + _app.TimeCapacity);
      if (IsDiscWriter())
      {
        Console.WriteLine("format: " + _writer.SelectedFormat + " of " + _writer.SupportedFormat + "; fit to disc: " + _writer.FitToDisc);
        Console.WriteLine("blank: " + _writer.IsBlank + "; erasable: " + _writer.IsErasable + "; viable: " + _writer.IsDiscViable);
      }
    }

    static void OnProgress(object sender, ProgressChangedEventArgs e)
    {
      // P0 scales by 100 and shows no decimals, so a value of 0.5 prints as 50 percent.
      Console.WriteLine("progress: " + e.ProgressPercentage.ToString("P0"));
    }

    static void OnCompletion(object sender, CompletionEventArgs e)
    {
      // The result line is printed before _idle is set, so a waiting "wait" step or Main resumes
      // only after it is out.
      Console.WriteLine(e.Exception == null ? "completed" : "completed with " + e.Exception.GetType().Name);
      _idle.Set();
    }
  }
}
