/*
 * Runs a service script in node. It first awaits the host-functions script, given the
 * host-functions object as data, and only then requires scriptFolder/serviceScript, so that setup
 * is done before the file's top-level code runs.
 */
using SolviLix.Platform.ScriptRunner.Types;

namespace SolviLix.Platform.ScriptRunner;

public class EdgeScriptRunner(IEdgeNodeEngine engine, IScriptHostFunctions hostFunctions)
{
  public async Task ExecuteScriptAsync(string scriptFolder, string serviceScript)
  {
    await engine.Func(hostFunctions.HostFunctionsScriptObj)(hostFunctions);
    await engine.Func("return function (file, callback) { require(file); callback(); };")(Path.Combine(scriptFolder, serviceScript));
  }
}
