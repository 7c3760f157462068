// Stand-in for the Service Fabric SDK and runtime, which no registry serves here: ServiceRuntime runs the service
// in this process and prints the SolviLix-Platform-... events to the console in place of the cluster's traces.
using System.Diagnostics.Tracing;
using System.Fabric;
using Microsoft.ServiceFabric.Services.Client;
using Microsoft.ServiceFabric.Services.Communication.Runtime;

namespace System.Fabric
{
  public record CodePackageActivationContext(string ApplicationName);

  public record StatelessServiceContext(Uri ServiceName, CodePackageActivationContext CodePackageActivationContext);
}

namespace Microsoft.ServiceFabric.Services.Communication.Runtime
{
  public class ServiceInstanceListener;
}

namespace Microsoft.ServiceFabric.Services.Client
{
  public record ServicePartitionKey(long Value);
}

namespace Microsoft.ServiceFabric.Services.Remoting.Client
{
  /// <summary>
  /// Create ignores both of its arguments, whereas Service Fabric returns a remoting proxy to the
  /// addressed service partition.
  /// </summary>
  public static class ServiceProxy
  {
    // The only other service here is the Service Manager stand-in.
    public static T Create<T>(Uri serviceUri, ServicePartitionKey partitionKey) =>
      (T)(object)new SolviLix.Platform.Stubs.ServiceManager();
  }
}

namespace Microsoft.ServiceFabric.Services.Runtime
{
  public abstract class StatelessService(StatelessServiceContext serviceContext)
  {
    public StatelessServiceContext Context { get; } = serviceContext;

    protected internal virtual Task RunAsync(CancellationToken cancellationToken) => Task.CompletedTask;

    protected internal virtual IEnumerable<ServiceInstanceListener> CreateServiceInstanceListeners() => [];
  }

  public static class ServiceRuntime
  {
    private static EventListener _consoleListener;

    /// <summary>
    /// Unlike Service Fabric, which creates instances as the cluster places them and opens their
    /// listeners, this stub calls the factory once right away, discards the listeners, ignores
    /// serviceTypeName and never cancels RunAsync.
    /// </summary>
    public static Task RegisterServiceAsync(string serviceTypeName, Func<StatelessServiceContext, StatelessService> serviceFactory)
    {
      _consoleListener ??= new PlatformEventListener();
      var application = Environment.GetEnvironmentVariable("Fabric_ApplicationName") ?? "fabric:/SolviLix.Platform";
      var service = serviceFactory(new StatelessServiceContext(
        new Uri(Environment.GetEnvironmentVariable("Fabric_ServiceName") ?? application + "/NodeHostService"),
        new CodePackageActivationContext(application)));
      service.CreateServiceInstanceListeners();
      Task.Run(() => service.RunAsync(CancellationToken.None));
      return Task.CompletedTask;
    }

    private class PlatformEventListener : EventListener
    {
      protected override void OnEventSourceCreated(EventSource eventSource)
      {
        if (eventSource.Name.StartsWith("SolviLix-Platform-"))
        {
          EnableEvents(eventSource, EventLevel.Verbose);
        }
      }

      protected override void OnEventWritten(EventWrittenEventArgs eventData) =>
        Console.WriteLine("{0} {1}: {2}", eventData.Level, eventData.EventName, string.Join(", ", eventData.Payload));
    }
  }
}
