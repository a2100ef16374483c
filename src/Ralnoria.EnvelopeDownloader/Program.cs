/*
 * Entry point: takes the API root from the RALNORIA_API_URL environment variable, with a fixed
 * fallback, then starts the Avalonia desktop app with the command-line arguments.
 */
using System;
using Avalonia;

namespace Ralnoria.EnvelopeDownloader
{
    public class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            ApplicationContext.ApiRootUrl = Environment.GetEnvironmentVariable("RALNORIA_API_URL") ?? "https://ralnoria.com/api";
            BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
        }

        public static AppBuilder BuildAvaloniaApp()
        {
            return AppBuilder.Configure<App>().UsePlatformDetect().WithInterFont().LogToTrace();
        }
    }
}
