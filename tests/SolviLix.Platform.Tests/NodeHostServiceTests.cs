/*
 * Checks the partition-key hash directly, and checks the script files provider's timeout with a
 * proxy that never answers. It also runs a host service end to end as a separate dotnet process
 * over the file-based Service Manager stub. RunServiceAsync writes services.json and version 2
 * scripts to a temp folder, points the host at them through environment variables, and reads its
 * console until the expected text appears; it fails after 30 seconds or when the output ends
 * first.
 */
using System.Diagnostics;
using System.Reflection;
using SolviLix.Platform.Common;
using SolviLix.Platform.Common.Services;
using SolviLix.Platform.SF.ActorsBase.Providers;
using SolviLix.Platform.SF.ActorsBase.Services;
using Xunit;

namespace SolviLix.Platform.Tests;

public class NodeHostServiceTests
{
  [Fact]
  public void PartitionKeyIsStableAndIgnoresCaseOnlyWhenAsked()
  {
    const string name = "fabric:/App/Service";
    // The literal pins the hash, so any change to encoding, casing or byte selection in
    // ToPartitionKey shows up here.
    Assert.Equal(-8513606620345256802L, name.ToPartitionKey(false));
    Assert.Equal(name.ToPartitionKey(false), name.ToLower().ToPartitionKey(false));
    Assert.NotEqual(name.ToPartitionKey(true), name.ToLower().ToPartitionKey(true));
    Assert.NotEqual(name.ToPartitionKey(false), "fabric:/App/Other".ToPartitionKey(false));
  }

  [Fact]
  public async Task ScriptGetsItsDescriptorAndLogs() => Assert.Contains(
    "ScriptInfo: fabric:/Test/Known, got {\"CurrentAppVersion\":\"2\",", await RunServiceAsync("Known", "ScriptInfo"));

  [Fact]
  public async Task UnknownServiceReportsFailedStart() => Assert.Contains("\"NotRunning\",\"LastResult\":\"ExecutionFailure\"," +
    "\"LastExecutionError\":\"Exception starting", await RunServiceAsync("Unknown", "Status of fabric:/Test/Unknown"));

  [Fact]
  public async Task ScriptThatThrowsFaultsExecution() =>
    Assert.Contains("Error: bad start", await RunServiceAsync("Bad", "ErrorMessage"));

  [Fact]
  public async Task SilentScriptSourceTimesOut()
  {
    var provider = new ScriptFilesProvider(new ScriptFileSourceManager(DispatchProxy.Create<IBusinessServiceManager, SilentServiceManager>()), TimeSpan.FromSeconds(0.1));
    await Assert.ThrowsAsync<TimeoutException>(() => provider.GetScriptFilesAsync("1.0.0", "work"));
  }

  private static async Task<string> RunServiceAsync(string service, string expected)
  {
    var folder = Directory.CreateTempSubdirectory().FullName;
    Directory.CreateDirectory(folder + "/2");
    File.WriteAllText(folder + "/services.json", "{'fabric:/Test/Known': {CurrentAppVersion: '2', Descriptor: {ServiceScript: 'test.js'}}," +
      "'fabric:/Test/Bad': {CurrentAppVersion: '2', Descriptor: {ServiceScript: 'bad.js'}}}");
    File.WriteAllText(folder + "/2/bad.js", "throw new Error('bad start');");
    File.WriteAllText(folder + "/2/test.js", "host.GetServiceDescriptor(null, (error, info) => console.log('got %s', info));");
    using var host = Process.Start(new ProcessStartInfo("dotnet", "SolviLix.Platform.SF.NodeHostService.dll")
    {
      RedirectStandardOutput = true,
      Environment = { ["ServiceManager_Folder"] = folder, ["Fabric_ServiceName"] = "fabric:/Test/" + service }
    });
    var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(30)).Token;
    var output = "";
    while (!output.Contains(expected))
    {
      output += (await host.StandardOutput.ReadLineAsync(timeout) ?? throw new EndOfStreamException(output)) + "\n";
    }

    // Kill(true) ends the whole process tree, including child processes such as node.
    host.Kill(true);
    return output;
  }

  public class SilentServiceManager : DispatchProxy
  {
    /// <summary>
    /// Every call returns a task that never completes, so only WaitAsync's timeout, 0.1 seconds
    /// here, can end the wait.
    /// </summary>
    protected override object Invoke(MethodInfo targetMethod, object[] args) => new TaskCompletionSource<Dictionary<string, byte[]>>().Task;
  }
}
