// Stand-in servers for the game: its REST backend (the routes ApiModel calls, under /api/), the licence server
// (always refuses), the storage host (files from storage/ beside the program) and, started below, the Photon relay.
// Settings: SERVERS_HTTP (default http://127.0.0.1:5080), SERVERS_SEED (seed folder, default Seed/ beside the
// program), SERVERS_STORAGE (media folder, default storage/ beside the program), PHOTON_SERVER (the relay).
using System;
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Logging;
using Servers.Backend;

namespace Servers
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var http = Environment.GetEnvironmentVariable("SERVERS_HTTP") ?? "http://127.0.0.1:5080";
            var seed = Environment.GetEnvironmentVariable("SERVERS_SEED") ?? Path.Combine(AppContext.BaseDirectory, "Seed");
            var storage = Environment.GetEnvironmentVariable("SERVERS_STORAGE") ?? Path.Combine(AppContext.BaseDirectory, "storage");

            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.ClearProviders();
            builder.Logging.AddSimpleConsole(o => o.SingleLine = true);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);

            var app = builder.Build();
            app.Urls.Add(http);

            var store = Store.Load(seed, storage);
            BackendServer.Map(app, store);

            Servers.Photon.PhotonRelay.Start(Environment.GetEnvironmentVariable("PHOTON_SERVER") ?? "127.0.0.1:5055");

            Console.WriteLine($"[Servers] backend and storage on {http} (seed {seed}, storage {storage})");
            app.Run();
        }
    }
}
