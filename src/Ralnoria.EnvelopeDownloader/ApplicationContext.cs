/*
 * Holds static state shared across the app: the logger, the current settings, whether they came
 * from disk, the API root address and the ids of envelopes already saved.
 */
using Avalonia.Controls;
using NLog;
using System.Collections.Generic;

namespace Ralnoria.EnvelopeDownloader
{
    public class ApplicationContext
    {
        public static Logger Log = LogManager.GetCurrentClassLogger();
        public static PersistedSettings UserKey { get; set; }

        public static bool IsUserKeyLoadedFromDisk { get; set; }

        public static string ApiRootUrl { get; set; }
        public static List<string> AlreadyDownloadedEnvelopes { get; set; }

        public static string VERSION = "2.1";
    }
}
