// Stand-in for Windows Media Center's disc writer API (the host program, which no registry
// serves): only what the add-in uses or implements.

using System;
using System.Collections;
using Microsoft.MediaCenter.AddIn.ListMaker;

namespace Microsoft.MediaCenter.AddIn.DiscWriter
{
  [Flags]
  public enum DiscFormat
  {
    None = 0,
    CdAudio = 1,
    Cdr = 2,
    Cdrw = 4,
    Dvdr = 8,
    Dvdrw = 16,
    DvdrDualLayer = 32
  }

  public interface DiscWriter
  {
    DiscFormat SupportedFormat { get; }
    DiscFormat SelectedFormat { get; set; }
    bool FitToDisc { get; set; }
    bool SupportsFitToDisc { get; }
    string InUseDriveLetter { get; }
    ArrayList AvailableDrives { get; }
    string SelectedDrive { set; }
    bool Erase(CompletionEventHandler ce);
    bool IsErasable { get; }
    bool IsBlank { get; }
    bool IsDiscViable { get; }
  }
}
