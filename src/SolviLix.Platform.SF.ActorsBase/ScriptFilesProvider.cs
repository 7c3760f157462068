/*
 * Fetches an app version's script files, throwing TimeoutException if the source takes longer than
 * timeout. It writes each file under workFolder/appVersion at its key's relative path, creating
 * subfolders as needed, and returns that folder's full path.
 */
using SolviLix.Platform.SF.ActorsBase.Services;

namespace SolviLix.Platform.SF.ActorsBase.Providers;

public class ScriptFilesProvider(ScriptFileSourceManager source, TimeSpan timeout)
{
  public async Task<string> GetScriptFilesAsync(string appVersion, string workFolder)
  {
    var files = await source.GetScriptFilesAsync(appVersion).WaitAsync(timeout);
    var folder = Path.GetFullPath(Path.Combine(workFolder, appVersion));
    foreach (var file in files)
    {
      var path = Path.Combine(folder, file.Key);
      Directory.CreateDirectory(Path.GetDirectoryName(path));
      await File.WriteAllBytesAsync(path, file.Value);
    }

    return folder;
  }
}
