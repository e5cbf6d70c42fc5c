// Stand-in for Windows Media Center's add-in API (the host program, which no registry serves):
// only what the add-in uses or implements.

using System.Collections;

namespace Microsoft.MediaCenter.AddIn
{
  public interface IAddInModule
  {
    void Initialize(IDictionary dictAppInfo, IDictionary dictEntryPoint);
    void Uninitialize();
  }
}
