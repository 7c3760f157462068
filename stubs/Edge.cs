// Stand-in for EdgeJs, which no registry serves here: one node child process runs the bridge below, and calls
// pass both ways as JSON lines over its stdin and stdout, where they start with \u0001.
using System.Collections.Concurrent;
using System.Diagnostics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EdgeJs;

public static class Edge
{
  private const string Bridge = @"const calls = {}; let next = 0;
const send = m => process.stdout.write('\u0001' + JSON.stringify(m) + '\n');
require('readline').createInterface({ input: process.stdin }).on('close', () => process.exit()).on('line', line => {
  const m = JSON.parse(line, (k, v) => v && v.$func ? (payload, callback) => {
    calls[++next] = callback || (() => {});
    send({ invoke: v.$func, id: next, payload });
  } : v);
  if (m.code === undefined) {
    const callback = calls[m.id]; delete calls[m.id];
    return callback(m.error ? new Error(m.error) : null, m.result);
  }
  const done = (error, result) => send({ id: m.id, error: error && String(error.stack || error), result });
  try { new Function('require', m.code)(require)(m.data, done); } catch (e) { done(e); }
});";

  private static readonly ConcurrentDictionary<int, TaskCompletionSource<object>> Calls = new();
  private static readonly ConcurrentDictionary<int, Func<object, Task<object>>> Functions = new();
  private static readonly JsonSerializerSettings Settings =
    new() { Converters = { new FunctionConverter() }, DateParseHandling = DateParseHandling.None };
  private static readonly Lazy<Process> Node = new(() =>
  {
    var node = Process.Start(new ProcessStartInfo("node", ["-e", Bridge]) { RedirectStandardInput = true, RedirectStandardOutput = true });
    node.OutputDataReceived += (sender, line) => Receive(line.Data);
    node.BeginOutputReadLine();
    return node;
  });
  private static int _lastId;

  /// <summary>
  /// Unlike EdgeJs, which compiles the code once when Func is called, this stub sends the code with
  /// every invocation, and node evaluates it anew each time, so setup in the outer function body
  /// reruns on each call.
  /// </summary>
  public static Func<object, Task<object>> Func(string code) => data =>
  {
    var id = Interlocked.Increment(ref _lastId);
    var call = Calls[id] = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
    Send(new { id, code, data });
    return call.Task;
  };

  private static void Send(object message)
  {
    var line = JsonConvert.SerializeObject(message, Settings);
    lock (Node.Value)
    {
      Node.Value.StandardInput.WriteLine(line);
    }
  }

  private static void Receive(string line)
  {
    if (line?.StartsWith('\u0001') != true)
    {
      Console.WriteLine(line);
      return;
    }

    var message = JsonConvert.DeserializeObject<JObject>(line[1..], Settings);
    var id = (int)message["id"];
    if (message["invoke"] == null)
    {
      Calls.TryRemove(id, out var call);
      _ = message["error"] == null ? call.TrySetResult(message["result"]?.ToObject<object>())
        : call.TrySetException(new Exception((string)message["error"]));
      return;
    }

    Functions[(int)message["invoke"]](message["payload"]?.ToObject<object>()).ContinueWith(task =>
      Send(new { id, error = task.Exception?.GetBaseException().Message, result = task.IsFaulted ? null : task.Result }));
  }

  // A .NET function reaches node as { $func: id }.
  private class FunctionConverter : JsonConverter
  {
    public override bool CanConvert(Type objectType) => typeof(Delegate).IsAssignableFrom(objectType);

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
      var id = Interlocked.Increment(ref _lastId);
      Functions[id] = (Func<object, Task<object>>)value;
      new JObject { ["$func"] = id }.WriteTo(writer);
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) =>
      throw new NotSupportedException();
  }
}
