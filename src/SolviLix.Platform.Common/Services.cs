/*
 * Declares the contract for a service manager that hands a host service its descriptor and its
 * script files by app version and takes its status reports, plus the data those calls carry.
 * ServiceStatus and ExecutionResult each declare a single value here.
 */
namespace SolviLix.Platform.Common.Services;

public interface IBusinessServiceManager
{
  Task<HostServiceDescriptorInfo> GetHostServiceDescriptorAsync(string serviceName);
  Task ReportHostServiceCurrentStatus(string serviceName, ServiceOperationalStatus status);
  Task<Dictionary<string, byte[]>> GetScriptFilesAsync(string appVersion);
}

public class HostServiceDescriptorInfo
{
  public string CurrentAppVersion { get; set; }
  public HostServiceDescriptor Descriptor { get; set; }
}

public class HostServiceDescriptor
{
  public string ServiceScript { get; set; }
}

public class ServiceOperationalStatus
{
  public ServiceStatus Status { get; set; }
  public ExecutionResult LastResult { get; set; }
  public string LastExecutionError { get; set; }
  public string Message { get; set; }
  public DateTime OperationTime { get; set; }
}

public enum ServiceStatus
{
  NotRunning
}

public enum ExecutionResult
{
  ExecutionFailure
}
