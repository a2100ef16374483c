/*
 * Drives MainWindow end to end against a RalnoriaApiServer hosted in the test process on a free
 * port. Tests mark accounts paid, seed the list of already downloaded envelope ids, fill the form
 * and click Download. They then check the message box text, the zips in the output folder, the
 * saved envelope list and the saved settings. The constructor starts the server and points
 * ApplicationContext.ApiRootUrl at it before any window opens; Dispose stops it before the base
 * class deletes the temporary folders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Newtonsoft.Json;
using Ralnoria.ApiServer;
using Xunit;

namespace Ralnoria.EnvelopeDownloader.Tests
{
    // Runs the downloads against the stand-in API server on the example data, hosted here.
    public class DownloadTests : MainWindowTest
    {
        /// <summary>
        /// Envelope ids of the example data: each downloaded envelope is written as &lt;id&gt;.zip,
        /// and its id is what the envelopes list records.
        /// </summary>
        private const string Lease = "1b6f7e2a-0c4d-4e8a-9a51-3f2d8c7b1a01";
        private const string ServiceContract = "1b6f7e2a-0c4d-4e8a-9a51-3f2d8c7b1a02";
        private const string EmploymentContract = "1b6f7e2a-0c4d-4e8a-9a51-3f2d8c7b1b01";
        /// <summary>
        /// Wait bound for one user's download; the organization test doubles it for two users.
        /// </summary>
        private const int DownloadSeconds = 90;

        /// <summary>
        /// Port 0 lets the OS pick a free port; the bound address is read back from Host.Urls once
        /// the host has started.
        /// </summary>
        private readonly RalnoriaApiServer server = new RalnoriaApiServer(Path.Combine(AppContext.BaseDirectory, "example-data"), "http://127.0.0.1:0");

        public DownloadTests()
        {
            // Starting on a pool thread and blocking there keeps the server's async continuations
            // off the test's UI thread, which Wait holds.
            Task.Run(() => server.Host.StartAsync()).Wait();
            // Program.Main does not run under the test host, so the root it would read from the
            // environment is set here instead.
            ApplicationContext.ApiRootUrl = server.Host.Urls.First();
        }

        public override void Dispose()
        {
            // The host is disposed on a pool thread for the same reason as at start, and before
            // the base class removes the folders.
            Task.Run(() => server.Host.DisposeAsync().AsTask()).Wait();
            base.Dispose();
        }

        private void AlreadyDownloaded(params string[] envelopes)
        {
            Directory.CreateDirectory(SettingsFolder);
            // Writes a JSON array of envelope ids to the settings folder's "envelopes" file; the
            // assertions expect the app to skip these ids.
            File.WriteAllText(Path.Combine(SettingsFolder, "envelopes"), JsonConvert.SerializeObject(envelopes));
        }

        private List<string> EnvelopeList()
        {
            return JsonConvert.DeserializeObject<List<string>>(File.ReadAllText(Path.Combine(SettingsFolder, "envelopes")));
        }

        private string[] Downloaded()
        {
            // Sorted by name because directory listing order is not fixed; the expected arrays are
            // written in that order.
            return Directory.GetFiles(output).Select(Path.GetFileName).OrderBy(f => f).ToArray();
        }

        private string[] ZipEntries(string envelope)
        {
            using (ZipArchive zip = ZipFile.OpenRead(Path.Combine(output, envelope + ".zip")))
            {
                return zip.Entries.Select(e => e.Name).OrderBy(e => e).ToArray();
            }
        }

        private void StartOrganizationDownload(string organizationKey)
        {
            Open();
            // Organization mode: an email plus an organization key replace the user's own key.
            Find<RadioButton>("radioButtonOrganization").IsChecked = true;
            Find<TextBox>("textBoxEmail").Text = "anna@example.com";
            Find<TextBox>("textBoxOrganizationKey").Text = organizationKey;
            Find<TextBox>("labelPath").Text = output;
            Click("buttonDownload");
        }

        [AvaloniaFact]
        public void DownloadsMyNewCompletedEnvelopes()
        {
            // The server answers only paid accounts, so every user a test downloads for is marked
            // paid first.
            server.MarkPaid("anna@example.com");
            // With Lease already listed, ServiceContract is the one new envelope expected. The
            // saved list afterwards keeps Lease and appends it.
            AlreadyDownloaded(Lease);
            Open();
            Find<TextBox>("textBoxMyKey").Text = "anna-api-key";
            Find<TextBox>("labelPath").Text = output;

            Click("buttonDownload");
            // The button is disabled as soon as the click is handled, while the download runs.
            Assert.False(Find<Button>("buttonDownload").IsEnabled);

            Assert.Equal("Download done, 1 new envelopes were downloaded", WaitForMessage(DownloadSeconds));
            Assert.Equal(new[] { ServiceContract + ".zip" }, Downloaded());
            Assert.Equal(new[] { "annex.txt", "contract.txt" }, ZipEntries(ServiceContract));
            Assert.Equal(new[] { Lease, ServiceContract }, EnvelopeList());
            // The key typed in the form is the one saved to settings.
            Assert.Equal("anna-api-key", SettingsManager.LoadSettings().Key);
            // Runs queued UI-thread work first, so any re-enable posted by the finished download
            // has taken effect.
            Dispatcher.UIThread.RunJobs();
            Assert.True(Find<Button>("buttonDownload").IsEnabled);
        }

        [AvaloniaFact]
        public void DownloadsTheEnvelopesOfEachOrganizationUser()
        {
            server.MarkPaid("anna@example.com");
            server.MarkPaid("ben@example.com");
            AlreadyDownloaded(Lease);
            StartOrganizationDownload("example-organization-key");

            // Two new envelopes across the organization's users, hence twice the single-download
            // wait.
            Assert.Equal("Download done, 2 new envelopes were downloaded", WaitForMessage(2 * DownloadSeconds));
            Assert.Equal(new[] { ServiceContract + ".zip", EmploymentContract + ".zip" }, Downloaded());
            Assert.Equal(new[] { "employment.txt" }, ZipEntries(EmploymentContract));
            Assert.Equal(new[] { Lease, ServiceContract, EmploymentContract }, EnvelopeList());
        }

        [AvaloniaFact]
        public void RefusedOrganizationUsersAreReported()
        {
            server.MarkPaid("anna@example.com");
            // A user's own key given as the organization key fails authentication, and nothing is
            // written.
            StartOrganizationDownload("anna-api-key");

            Assert.Equal("Please make sure the entered email address and organization key values are correct", WaitForMessage());
            Assert.Empty(Downloaded());
        }

        // Settings loaded from disk: the user's details are checked before anything is downloaded.
        [AvaloniaTheory]
        [InlineData("anna-api-key", true, "Download done, no new completed envelopes were downloaded")]
        [InlineData("anna-api-key", false, "Sorry but API access is allowed only for paid Ralnoria accounts. Please download your envelopes directly from ralnoria.com ")]
        [InlineData("wrong-key", true, "Invalid API key entered, please enter a valid key")]
        [InlineData(null, true, "Request failed, please check entered data and your internet connection. Retry afterwards")]
        public void SavedKeyIsCheckedFirst(string key, bool paid, string message)
        {
            if (paid)
            {
                server.MarkPaid("anna@example.com");
            }
            if (key == null)
            {
                // The stopped server makes the request fail to connect while the saved key stays
                // valid, which yields the generic failure message.
                Task.Run(() => server.Host.StopAsync()).Wait();
            }
            SettingsManager.SaveSettings(new PersistedSettings { Email = string.Empty, Key = key ?? "anna-api-key", Path = output });
            // With both ids already listed, the paid, valid-key row expects "no new" envelopes. So
            // no row should write a file.
            AlreadyDownloaded(Lease, ServiceContract);
            Open();

            Click("buttonDownload");

            Assert.Equal(message, WaitForMessage());
            Assert.Empty(Downloaded());
        }

        // Settings loaded from disk, then the key and the output path are changed in the form.
        [AvaloniaFact]
        public void EditedSettingsReplaceTheSavedOnes()
        {
            server.MarkPaid("anna@example.com");
            // The saved key is wrong and the saved path is the temporary root; the edited form
            // values must be used and then saved.
            SettingsManager.SaveSettings(new PersistedSettings { Email = string.Empty, Key = "wrong-key", Path = folder });
            AlreadyDownloaded(Lease, ServiceContract);
            Open();
            Find<TextBox>("textBoxMyKey").Text = "anna-api-key";
            Find<TextBox>("labelPath").Text = output;

            Click("buttonDownload");

            // This message shows the typed key, not the saved wrong one, was sent.
            Assert.Equal("Download done, no new completed envelopes were downloaded", WaitForMessage());
            PersistedSettings saved = SettingsManager.LoadSettings();
            Assert.Equal("anna-api-key", saved.Key);
            Assert.Equal(output, saved.Path);
        }
    }
}
