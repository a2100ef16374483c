using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Dialogs;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(Ralnoria.EnvelopeDownloader.Tests.MainWindowTest))]
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ralnoria.EnvelopeDownloader.Tests
{
    // Each test starts the program anew: settings and lists under a fresh ApplicationData folder,
    // MainWindow made by the program's own App.
    public abstract class MainWindowTest : IDisposable
    {
        protected readonly string folder = Directory.CreateTempSubdirectory().FullName;
        protected readonly string output;
        protected MainWindow window;

        public static AppBuilder BuildAvaloniaApp()
        {
            // The headless session sets the App up without a lifetime, and none can be given after;
            // the program's own start gives it a desktop lifetime, so the test hands one in too.
            // Managed dialogs: Avalonia's own folder chooser, the one "..." opens under X11.
            return AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions()).UseManagedSystemDialogs()
                .AfterPlatformServicesSetup(builder => typeof(AppBuilder).GetField("_lifetime", BindingFlags.NonPublic | BindingFlags.Instance)
                    .SetValue(builder, new ClassicDesktopStyleApplicationLifetime { ShutdownMode = ShutdownMode.OnExplicitShutdown }));
        }

        protected MainWindowTest()
        {
            output = Directory.CreateDirectory(Path.Combine(folder, "output")).FullName;
            // ApplicationData is XDG_CONFIG_HOME on Linux, and only when that folder exists.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(folder, "config")).FullName);
            ApplicationContext.UserKey = null;
            ApplicationContext.IsUserKeyLoadedFromDisk = false;
        }

        protected string SettingsFolder => Path.Combine(folder, "config", "RalnoriaEnvelopeDownloader");

        protected void Open()
        {
            window = ApplicationUtilities.GetMainWindow();
            window.Show();
            Dispatcher.UIThread.RunJobs();
        }

        protected T Find<T>(string name) where T : Control
        {
            return window.FindControl<T>(name);
        }

        protected void Click(string button)
        {
            Find<Button>(button).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        // Runs the UI thread's jobs until a window owned by MainWindow opens, and hands it over.
        protected Window WaitForDialog(int seconds = 10)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (window.OwnedWindows.Count == 0)
            {
                Assert.True(watch.Elapsed.TotalSeconds < seconds, "no dialog was shown");
                Dispatcher.UIThread.RunJobs();
                Thread.Sleep(50);
            }
            Dispatcher.UIThread.RunJobs();
            return window.OwnedWindows[0];
        }

        // The text of the message box shown over MainWindow, which is then closed.
        protected string WaitForMessage(int seconds = 10)
        {
            Window box = WaitForDialog(seconds);
            string text = box.GetLogicalDescendants().OfType<TextBlock>().First().Text;
            box.Close();
            Dispatcher.UIThread.RunJobs();
            return text;
        }

        public virtual void Dispose()
        {
            window?.Close();
            Directory.Delete(folder, true);
        }
    }
}
