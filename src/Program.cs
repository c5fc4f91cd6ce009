/*
 * Runs a generic host as a Windows service, binds the AutConv configuration section (including an
 * optional external JSON file) to AutConvSettings, and starts Worker.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Configuration.Json;
using Microsoft.Extensions.Hosting;
using WorkerAutConv;

public class Program
{
    public static void Main(string[] args)
    {
        CreateHostBuilder(args).Build().Run();
    }

    public static IHostBuilder CreateHostBuilder(string[] args) =>
        Host.CreateDefaultBuilder(args)
            .UseWindowsService()
            .ConfigureAppConfiguration((hostingContext, config) =>
            {
                // Adiciona o appsettings.json externo
                var appSettingsPath = "C:\\Windows\\System32\\appsettings.json";
                // This file is added after the default sources, so its keys override theirs, and a
                // missing file is skipped instead of stopping startup.
                config.AddJsonFile(appSettingsPath, optional: true, reloadOnChange: true);
            })
            .ConfigureServices((hostContext, services) =>
            {
                services.AddHostedService<Worker>();
                services.Configure<AutConvSettings>(hostContext.Configuration.GetSection("AutConv"));
            });
}
