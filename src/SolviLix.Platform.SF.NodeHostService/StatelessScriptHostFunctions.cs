/*
 * Supplies the callbacks a running script can invoke on its host. The four log levels are
 * forwarded to the stateless script event source, tagged with the service context. State saving
 * and loading do nothing and complete with null. A descriptor getter returns the service
 * descriptor info as compact JSON. The object also carries the host functions script text and the
 * console-override flag.
 */
using System.Fabric;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SolviLix.Platform.Common.Services;
using SolviLix.Platform.SF.ActorsBase;
using SolviLix.Platform.ScriptRunner.Types;


namespace SolviLix.Platform.SF.NodeHostService
{
  public class StatelessScriptHostFunctions : IScriptHostFunctions
  {
    /// <summary>
    /// The descriptor info and context are captured for use by the callbacks, and hostFuncs is
    /// stored unchanged.
    /// </summary>
    public StatelessScriptHostFunctions(HostServiceDescriptorInfo serviceInfo, StatelessServiceContext serviceContext, string hostFuncs,
  bool overrideConsole = true)
    {
      _serviceInfo = serviceInfo;
      _serviceContext = serviceContext;
      HostFunctionsScriptObj = hostFuncs;
      OverrideConsole = overrideConsole;
    }
  

    private readonly StatelessServiceContext _serviceContext;
    private readonly HostServiceDescriptorInfo _serviceInfo;

    public string HostFunctionsScriptObj { get; private set; }

    public bool OverrideConsole { get; private set; }

    /// <summary>
    /// Each getter builds a new delegate. The message is passed to the event source as the same
    /// object, and the returned task is already completed with null, so the synchronous call fits
    /// the async Func shape.
    /// </summary>
    public System.Func<object, Task<object>> LogVerbose
    {
      get
      {
        return message =>
        {
          PlatformStatelessScriptEventSource.Current.ScriptVerbose(_serviceContext, message);
          return Task.FromResult<object>(null);
        };
      }
    }

    public System.Func<object, Task<object>> LogInfo
    {
      get
      {
        return message =>
        {
          PlatformStatelessScriptEventSource.Current.ScriptInfo(_serviceContext, message);
          return Task.FromResult<object>(null);
        };
      }

    }

    public System.Func<object, Task<object>> LogWarning
    {
      get
      {
        return message =>
        {
          PlatformStatelessScriptEventSource.Current.ScriptWarning(_serviceContext, message);
          return Task.FromResult<object>(null);
        };
      }
    }

    public System.Func<object, Task<object>> LogError
    {
      get
      {
        return message =>
        {
          PlatformStatelessScriptEventSource.Current.ScriptError(_serviceContext, message);
          return Task.FromResult<object>(null);
        };
      }
    }

    /// <summary>
    /// This is a stub and not really implemented 
    /// </summary>
    public System.Func<object, Task<object>> SaveState
    {
      get
      {
        // Ignores its argument and completes at once with null.
        return message => Task.FromResult<object>(null);
      }
    }

    /// <summary>
    /// This is a stub and not really implemented 
    /// </summary>
    public System.Func<object, Task<object>> GetState
    {
      get
      {
        // Likewise returns null, so a caller never receives stored state.
        return message => Task.FromResult<object>(null);
      }
    }

    public System.Func<object, Task<object>> GetServiceDescriptor
    {
      get
      {
        return message =>
        {
          // Serialized on every call, so it reflects the descriptor object's values at that
          // moment; Formatting.None yields a single-line string.
          var serviceInfo = JsonConvert.SerializeObject(_serviceInfo,Formatting.None);
          return Task.FromResult<object>(serviceInfo);
        };
      }
    }

  }
}
