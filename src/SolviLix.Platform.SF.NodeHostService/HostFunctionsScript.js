return function (host, callback) {
  global.host = host;
  if (host.OverrideConsole) {
    var format = require('util').format;
    var route = log => function () { log(format.apply(null, arguments)); };
    console.log = console.info = route(host.LogInfo);
    console.warn = route(host.LogWarning);
    console.error = route(host.LogError);
    console.debug = route(host.LogVerbose);
  }
  callback();
};
