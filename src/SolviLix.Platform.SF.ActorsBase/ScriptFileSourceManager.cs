/*
 * Passes script-file requests straight to the injected service manager, adding no checks.
 */
using SolviLix.Platform.Common.Services;

namespace SolviLix.Platform.SF.ActorsBase.Services;

public class ScriptFileSourceManager(IBusinessServiceManager serviceManager)
{
  public Task<Dictionary<string, byte[]>> GetScriptFilesAsync(string appVersion) => serviceManager.GetScriptFilesAsync(appVersion);
}
