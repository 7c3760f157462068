/*
 * Defines three event sources, each used through its shared Current instance: one for
 * stateless-service messages, one for stateful service-host registration, and one for script
 * output. The public NonEvent wrappers take a StatelessServiceContext and turn its ServiceName and
 * the message into strings. They then call the private event methods, so every such event carries
 * the service name first and the text second.
 */
using System.Diagnostics.Tracing;
using System.Fabric;

namespace SolviLix.Platform.SF.ActorsBase;

[EventSource(Name = "SolviLix-Platform-StatelessService")]
public sealed class PlatformStatelessServiceEventSource : EventSource
{
  public static readonly PlatformStatelessServiceEventSource Current = new();

  [NonEvent]
  public void ErrorMessage(StatelessServiceContext context, object message) => ErrorMessage($"{context.ServiceName}", $"{message}");

  [NonEvent]
  public void VerboseMessage(StatelessServiceContext context, string message) => VerboseMessage($"{context.ServiceName}", message);

  /// <summary>
  /// The id in the Event attribute must equal the first WriteEvent argument, and the parameters
  /// must be passed in declared order, for the event to be written as declared. Ids are counted per
  /// source, which is why 1 and 2 recur across these classes.
  /// </summary>
  [Event(1, Level = EventLevel.Error)]
  private void ErrorMessage(string serviceName, string message) => WriteEvent(1, serviceName, message);

  [Event(2, Level = EventLevel.Verbose)]
  private void VerboseMessage(string serviceName, string message) => WriteEvent(2, serviceName, message);
}

[EventSource(Name = "SolviLix-Platform-StatefulService")]
public sealed class PlatformStatefulServiceEventSource : EventSource
{
  public static readonly PlatformStatefulServiceEventSource Current = new();

  [Event(1, Level = EventLevel.Informational)]
  public void ServiceTypeRegistered(int hostProcessId, string serviceType) => WriteEvent(1, hostProcessId, serviceType);

  [Event(2, Level = EventLevel.Error)]
  public void ServiceHostInitializationFailed(string exception) => WriteEvent(2, exception);
}

[EventSource(Name = "SolviLix-Platform-StatelessScript")]
public sealed class PlatformStatelessScriptEventSource : EventSource
{
  public static readonly PlatformStatelessScriptEventSource Current = new();

  [NonEvent]
  public void ScriptVerbose(StatelessServiceContext context, object message) => ScriptVerbose($"{context.ServiceName}", $"{message}");

  [NonEvent]
  public void ScriptInfo(StatelessServiceContext context, object message) => ScriptInfo($"{context.ServiceName}", $"{message}");

  [NonEvent]
  public void ScriptWarning(StatelessServiceContext context, object message) => ScriptWarning($"{context.ServiceName}", $"{message}");

  [NonEvent]
  public void ScriptError(StatelessServiceContext context, object message) => ScriptError($"{context.ServiceName}", $"{message}");

  [Event(1, Level = EventLevel.Verbose)]
  private void ScriptVerbose(string serviceName, string message) => WriteEvent(1, serviceName, message);

  [Event(2, Level = EventLevel.Informational)]
  private void ScriptInfo(string serviceName, string message) => WriteEvent(2, serviceName, message);

  [Event(3, Level = EventLevel.Warning)]
  private void ScriptWarning(string serviceName, string message) => WriteEvent(3, serviceName, message);

  [Event(4, Level = EventLevel.Error)]
  private void ScriptError(string serviceName, string message) => WriteEvent(4, serviceName, message);
}
