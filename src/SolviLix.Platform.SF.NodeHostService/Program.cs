using System;
using System.Diagnostics;
using System.Threading;
using Microsoft.ServiceFabric.Services.Runtime;
using SolviLix.Platform.SF.ActorsBase;


namespace SolviLix.Platform.SF.NodeHostService
{
  internal static class Program
  {
    /// <summary>
    /// This is the entry point of the service host process.
    /// </summary>
    private static void Main()
    {
      try
      {
        // The ServiceManifest.XML file defines one or more service type names.
        // Registering a service maps a service type name to a .NET type.
        // When Service Fabric creates an instance of this service type,
        // an instance of the class is created in this host process.

        ServiceRuntime.RegisterServiceAsync("SolviLix.Platform.SF.NodeHostServiceType",
            context => new NodeHostService(context)).GetAwaiter().GetResult();

        // Logged only after registration completes without throwing.
        PlatformStatefulServiceEventSource.Current.ServiceTypeRegistered(Process.GetCurrentProcess().Id,
          typeof(NodeHostService).Name);

        // Prevents this host process from terminating so services keep running. 
        Thread.Sleep(Timeout.Infinite);
      }
      catch (Exception e)
      {
        PlatformStatefulServiceEventSource.Current.ServiceHostInitializationFailed(e.ToString());
        // Rethrown so the host process ends and Service Fabric sees the failure, after the failure
        // is logged.
        throw;
      }
    }
  }
}
