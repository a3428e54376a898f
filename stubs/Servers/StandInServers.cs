// Stand-in for the outside servers the app calls over HTTP, on one loopback port: the Google
// Sheets gviz endpoint (GvizSheets), the company website (CompanySite), the sign-in server
// (SignIn) and the tracking and push-registration API (TrackingApi). Settings, from the
// arguments or the environment: "urls" (default http://127.0.0.1:5080) and "data", the folder
// holding sheets/{gid}.csv (default: the data folder beside the program).
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Servers
{
    public static class StandInServers
    {
        public const string DefaultUrl = "http://127.0.0.1:5080";

        /// <summary>
        /// Builds the server from command-line style arguments, e.g. "--urls", "http://127.0.0.1:0",
        /// "--data", folder. The head and the tests may call this and StartAsync it in-process;
        /// with port 0 the bound address is in app.Urls after the start.
        /// </summary>
        public static WebApplication Create(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            if (string.IsNullOrEmpty(builder.Configuration["urls"]))
                builder.WebHost.UseUrls(DefaultUrl);

            var dataFolder = builder.Configuration["data"];
            if (string.IsNullOrEmpty(dataFolder))
                dataFolder = Path.Combine(AppContext.BaseDirectory, "data");
            var sheets = new GvizSheets(Path.Combine(Path.GetFullPath(dataFolder), "sheets"));

            var app = builder.Build();

            // Google Sheets: any workbook id gives the demo workbook; tq (column selection) is not supported.
            app.MapGet("/spreadsheets/d/{workbook}/gviz/tq", (string gid) =>
            {
                var response = sheets.GetResponse(string.IsNullOrEmpty(gid) ? "0" : gid);
                return response == null
                    ? Results.NotFound($"No sheet with gid {gid}")
                    : Results.Text(response, "application/javascript; charset=utf-8");
            });

            // The sign-in server (the app's account URL) and the tracking API (its API URL), the
            // API seeded from the same workbook.
            SignIn.Map(app);
            TrackingApi.Map(app, sheets);

            // Company website: the terms and conditions, served at any path ending in .pdf
            // (the app's URL is {VALROREN_COMPANY_URL}/terms-and-conditions.pdf).
            app.MapGet("/{**path}", (string path) =>
                path != null && path.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase)
                    ? Results.File(CompanySite.TermsAndConditionsPdf, "application/pdf")
                    : Results.NotFound());

            return app;
        }
    }
}
