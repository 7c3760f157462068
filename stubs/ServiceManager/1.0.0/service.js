// Example script: answers each request with its descriptor.
require('http').createServer((request, response) => {
  console.log('%s %s', request.method, request.url);
  host.GetServiceDescriptor(null, (error, descriptor) => response.end(error ? String(error) : descriptor));
}).listen(process.env.PORT || 8080, '127.0.0.1');
