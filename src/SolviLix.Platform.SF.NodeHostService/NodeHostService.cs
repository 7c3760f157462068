/*
 * Runs as a Service Fabric stateless service whose job is to start one script. On start it asks a
 * service manager, reached over remoting, for this service's descriptor. It fetches the script
 * files for the descriptor's current app version into a work folder. It then runs the descriptor's
 * service script through a script runner that is given host callbacks. A startup failure is logged
 * and reported back to the manager as a not-running status instead of faulting RunAsync, which
 * then idles until Service Fabric cancels it.
 */
using System;
using System.Collections.Generic;
using System.Fabric;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.ServiceFabric.Services.Client;
using Microsoft.ServiceFabric.Services.Communication.Runtime;
using Microsoft.ServiceFabric.Services.Remoting.Client;
using Microsoft.ServiceFabric.Services.Runtime;
using SolviLix.Platform.Common;
using SolviLix.Platform.Common.Services;
using SolviLix.Platform.ScriptRunner;
using SolviLix.Platform.SF.ActorsBase;
using SolviLix.Platform.SF.ActorsBase.Providers;
using SolviLix.Platform.SF.ActorsBase.Services;
using SolviLix.Platform.ScriptRunner.Types;

namespace SolviLix.Platform.SF.NodeHostService
{
  /// <summary>
  /// An instance of this class is created for each service instance by the Service Fabric runtime.
  /// </summary>
  internal sealed class NodeHostService : StatelessService
  {
    private readonly string _applicationUri;
    private readonly Uri _serviceManagerUri;
    private readonly IEdgeNodeEngine _scriptEngine;
    private HostServiceDescriptorInfo SrvDescriptorInfo;
    private EdgeScriptRunner scriptRunner;

    /// <summary>
    /// Read from the process base directory while the instance is constructed, so a missing or
    /// unreadable file makes the constructor throw.
    /// </summary>
    private readonly string HostFunctionsScript =
      File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HostFunctionsScript.js"));

    /// <summary>
    /// Passed to the ScriptFilesProvider as its timeout for obtaining the script files.
    /// </summary>
    private readonly TimeSpan ScriptFileProviderTimeout = TimeSpan.FromSeconds(10);

    public NodeHostService(StatelessServiceContext context)
      : base(context)
    {
      _applicationUri = Context.CodePackageActivationContext.ApplicationName;
      // The manager's address is derived from the application name; for example, "fabric:/App"
      // becomes "fabric:/App/SolviLix.Platform.SF.ServiceManager".
      _serviceManagerUri = new Uri(_applicationUri + "/SolviLix.Platform.SF.ServiceManager");

      _scriptEngine = new EdgeScriptEngine();

    }


    /// <summary>
    /// This is the main entry point for your service instance.
    /// </summary>
    /// <param name="cancellationToken">Canceled when Service Fabric needs to shut down this service instance.</param>
    protected override async Task RunAsync(CancellationToken cancellationToken)
    {
      // start the node and wait until the user terminates the instance. 
      await RunNode(cancellationToken);

      // Keeps RunAsync alive whether the node started or failed; on cancellation,
      // ThrowIfCancellationRequested or Task.Delay throws OperationCanceledException, which ends
      // the method.
      while (true)
      {
        cancellationToken.ThrowIfCancellationRequested();

        await Task.Delay(TimeSpan.FromSeconds(5), cancellationToken);

      }
    }

    /// <summary>
    /// Catches every startup exception, so RunAsync always goes on to its idle loop instead of
    /// faulting.
    /// </summary>
    private async Task RunNode(CancellationToken cancellationToken)
    {
      try
      {
        await StartNode(cancellationToken);
      }

      catch (Exception ex)
      {
        string exMsg = string.Format("Exception starting Node.js script in listening service  '{0}'", Context.ServiceName);

        try
        {

          // Reporting is guarded on its own; if it fails, that error is logged separately, and the
          // finally block still logs the original exception.
          await ReportErrorAsync(exMsg);


        }
        catch (Exception err)
        {
          PlatformStatelessServiceEventSource.Current.ErrorMessage(Context, new
          {
            Message = string.Format("Exception when reporting error status from listening service '{0}'", Context.ServiceName),
            Exception = err.GetBaseException().ToString()
          });

        }
        finally
        {
          PlatformStatelessServiceEventSource.Current.ErrorMessage(Context, new
          {
            Message = exMsg,
            Exception = ex.GetBaseException().ToString()
          });

        }

      }
    }


    /// <summary>
    /// The order matters because the descriptor must be fetched first. Its CurrentAppVersion
    /// selects the files, and its Descriptor.ServiceScript names the script to execute.
    /// </summary>
    private async Task StartNode(CancellationToken cancellationToken)
    {
      cancellationToken.ThrowIfCancellationRequested();
      IBusinessServiceManager serviceManager = GetServiceManager();

      SrvDescriptorInfo = await GetUpdatedDescriptorFromServiceManager(serviceManager);

      // The script file manager takes care of getting the script files
      var filesProvider = new ScriptFilesProvider(new ScriptFileSourceManager(serviceManager),
        ScriptFileProviderTimeout);

      // This relative target folder resolves against the process's current working directory.
      var scriptFiles = await filesProvider.GetScriptFilesAsync(SrvDescriptorInfo.CurrentAppVersion, "../../work/");

      // The host callbacks receive the same descriptor and service context, and passing true turns
      // on the console override.
      scriptRunner = new EdgeScriptRunner(_scriptEngine,
         new StatelessScriptHostFunctions(SrvDescriptorInfo, this.Context, HostFunctionsScript, true));
      await scriptRunner.ExecuteScriptAsync(scriptFiles, SrvDescriptorInfo.Descriptor.ServiceScript);

    }

    /// <summary>
    /// Logs and rethrows, so a lookup failure reaches RunNode's handler and is reported as a
    /// startup failure.
    /// </summary>
    private async Task<HostServiceDescriptorInfo> GetUpdatedDescriptorFromServiceManager(IBusinessServiceManager serviceManager)
    {
      try
      {
        var srvDescriptorInfo = await serviceManager.GetHostServiceDescriptorAsync(Context.ServiceName.ToString());

        PlatformStatelessServiceEventSource.Current.VerboseMessage(Context, "Received listening service descriptor from Service Manager");

        return srvDescriptorInfo;
      }

      catch (Exception ex)
      {
        PlatformStatelessServiceEventSource.Current.ErrorMessage(Context, new
        {
          Message = "Error retrieving saved listening service descriptor.",
          Exception = ex.GetBaseException().ToString()
        });

        throw;
      }

    }
    /// <summary>
    /// Optional override to create listeners (e.g., HTTP, Service Remoting, WCF, etc.) for this service replica to handle client or user requests.
    /// </summary>
    /// <returns>A collection of listeners.</returns>
    protected override IEnumerable<ServiceInstanceListener> CreateServiceInstanceListeners()
    {
      // An empty array means Service Fabric opens no endpoints for this service.
      return new ServiceInstanceListener[0];
    }


    /// <summary>
    /// Sends a status of NotRunning with ExecutionFailure, carrying the startup message and a UTC
    /// timestamp, to the manager entry keyed by this service's name.
    /// </summary>
    private async Task ReportErrorAsync(string message)
    {
      ServiceOperationalStatus status = new ServiceOperationalStatus
      {
        Status = ServiceStatus.NotRunning,
        LastResult = ExecutionResult.ExecutionFailure,
        LastExecutionError = message,
        Message = "Restarted after exception",
        OperationTime = DateTime.UtcNow
      };

      IBusinessServiceManager serviceManager = GetServiceManager();


      await serviceManager.ReportHostServiceCurrentStatus(Context.ServiceName.ToString(), status);

    }

    /// <summary>
    /// Creates a new proxy on every call, addressed to the manager partition selected by a key
    /// computed from this service's name.
    /// </summary>
    private IBusinessServiceManager GetServiceManager()
    {
      // Get service manager proxy
      return ServiceProxy.Create<IBusinessServiceManager>(
        _serviceManagerUri, new ServicePartitionKey(Context.ServiceName.ToString().ToPartitionKey(false)));

    }
  }

}
