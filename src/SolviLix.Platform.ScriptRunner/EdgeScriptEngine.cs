/*
 * Hands code to the static Edge.Func through IEdgeNodeEngine.
 */
using EdgeJs;
using SolviLix.Platform.ScriptRunner.Types;

namespace SolviLix.Platform.ScriptRunner;

public class EdgeScriptEngine : IEdgeNodeEngine
{
  public Func<object, Task<object>> Func(string code) => Edge.Func(code);
}
