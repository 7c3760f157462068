// Stand-in for the platform's Service Manager service (not in this repo), over the folder ServiceManager_Folder:
// services.json maps service names to descriptors, <version>/ holds the script files.
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SolviLix.Platform.Common.Services;

namespace SolviLix.Platform.Stubs;

public class ServiceManager : IBusinessServiceManager
{
  private readonly string _folder = Environment.GetEnvironmentVariable("ServiceManager_Folder") ?? "../../stubs/ServiceManager";

  public async Task<HostServiceDescriptorInfo> GetHostServiceDescriptorAsync(string serviceName) =>
    JsonConvert.DeserializeObject<Dictionary<string, HostServiceDescriptorInfo>>(
      await File.ReadAllTextAsync(Path.Combine(_folder, "services.json")))[serviceName];

  public Task ReportHostServiceCurrentStatus(string serviceName, ServiceOperationalStatus status)
  {
    Console.WriteLine("Status of {0}: {1}", serviceName, JsonConvert.SerializeObject(status, new StringEnumConverter()));
    return Task.CompletedTask;
  }

  public Task<Dictionary<string, byte[]>> GetScriptFilesAsync(string appVersion)
  {
    var folder = Path.Combine(_folder, appVersion);
    return Task.FromResult(Directory.GetFiles(folder, "*", SearchOption.AllDirectories)
      .ToDictionary(file => Path.GetRelativePath(folder, file), File.ReadAllBytes));
  }
}
