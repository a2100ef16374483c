/*
 * Static helpers for the desktop app. Messages and the main-window lookup both go through the
 * application's classic desktop lifetime. URLs are opened through the OS shell. A folder counts as
 * writable only after a real file has been created in it.
 */
using System.Diagnostics;
using System.IO;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using ThingLing.Controls;

namespace Ralnoria.EnvelopeDownloader
{
    public static class ApplicationUtilities
    {
        public static void ShowInformationMessage(string message)
        {
            MessageBox.Show(GetMainWindow(), message, "Ralnoria Envelope Downloader");
        }

        public static MainWindow GetMainWindow()
        {
            // Throws InvalidCastException when the lifetime is not classic desktop, and gives null
            // before App has set MainWindow.
            return (MainWindow)((IClassicDesktopStyleApplicationLifetime)Application.Current.ApplicationLifetime).MainWindow;
        }

        public static void OpenBrowser(string url)
        {
            // With UseShellExecute the OS opens the URL with its default handler instead of trying
            // to run it as a program.
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }

        public static bool IsDirectoryWritable(string path, bool throwIfFails)
        {
            try
            {
                // A random name avoids clashing with an existing file, and DeleteOnClose removes
                // the probe when the using block disposes it.
                using (File.Create(Path.Combine(path, Path.GetRandomFileName()), 1, FileOptions.DeleteOnClose))
                {
                    return true;
                }
            }
            catch
            {
                // Any exception counts as not writable: missing folder, no rights or a bad path.
                // Rethrowing keeps the original exception for callers that want the reason.
                if (throwIfFails)
                {
                    throw;
                }
                return false;
            }
        }
    }
}
