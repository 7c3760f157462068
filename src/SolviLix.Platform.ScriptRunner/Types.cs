/*
 * Abstractions the runner uses: turning node code into callable functions, and the host-functions
 * script.
 */
namespace SolviLix.Platform.ScriptRunner.Types;

public interface IEdgeNodeEngine
{
  Func<object, Task<object>> Func(string code);
}

public interface IScriptHostFunctions
{
  string HostFunctionsScriptObj { get; }
}
