// Stand-in for the outside servers the app calls over HTTP: the Google Sheets gviz endpoint with
// the demo workbook, the company website's terms-and-conditions PDF, the sign-in server and the
// tracking and push-registration API.
// Usage: dotnet run --project stubs/Servers -- --urls http://127.0.0.1:5080 [--data <folder>]
Servers.StandInServers.Create(args).Run();
