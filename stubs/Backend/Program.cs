// Stand-in for the client's HTTP backend: the entry point. Runs the stand-in on http://localhost:5096
// (or the address given with --urls / ASPNETCORE_URLS); everything else is in BackendHost.
using StubBackend;

var app = BackendHost.Create(args);
app.Run();
