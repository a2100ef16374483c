/*
 * Tests MainWindow's form without starting a server. They cover saved settings filling the
 * controls, switching between user and organization mode, and choosing an output folder through
 * Avalonia's managed chooser. They also cover the field checks that run before any download
 * starts. Each test starts from the empty settings folder that MainWindowTest prepares.
 */
using System.IO;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Dialogs.Internal;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Xunit;

namespace Ralnoria.EnvelopeDownloader.Tests
{
    public class MainWindowTests : MainWindowTest
    {
        [AvaloniaFact]
        public void SavedSettingsFillTheForm()
        {
            // Settings saved with an email come back in organization mode, with the key placed in
            // the organization key box.
            SettingsManager.SaveSettings(new PersistedSettings { Email = "anna@example.com", Key = "organization-key", Path = output });

            Open();

            Assert.Equal("Ralnoria Envelope Downloader v2.1", window.Title);
            Assert.True(ApplicationContext.IsUserKeyLoadedFromDisk);
            Assert.True(Find<RadioButton>("radioButtonOrganization").IsChecked);
            Assert.True(Find<StackPanel>("panelOrganization").IsVisible);
            Assert.False(Find<StackPanel>("panelUser").IsVisible);
            Assert.Equal("anna@example.com", Find<TextBox>("textBoxEmail").Text);
            Assert.Equal("organization-key", Find<TextBox>("textBoxOrganizationKey").Text);
            Assert.Equal(output, Find<TextBox>("labelPath").Text);
            // The fresh settings folder has no envelopes file, and the list loads empty.
            Assert.Empty(ApplicationContext.AlreadyDownloadedEnvelopes);
        }

        [AvaloniaFact]
        public void ModeSwitchSwapsTheKeyBoxes()
        {
            // Without saved settings the form opens in user mode.
            Open();
            Assert.True(Find<StackPanel>("panelUser").IsVisible);
            Assert.False(Find<StackPanel>("panelOrganization").IsVisible);

            Find<RadioButton>("radioButtonOrganization").IsChecked = true;
            Assert.False(Find<StackPanel>("panelUser").IsVisible);
            Assert.True(Find<StackPanel>("panelOrganization").IsVisible);

            Find<RadioButton>("radioButtonUser").IsChecked = true;
            Assert.True(Find<StackPanel>("panelUser").IsVisible);
            Assert.False(Find<StackPanel>("panelOrganization").IsVisible);
        }

        [AvaloniaFact]
        public void ChosenFolderIsShownAndOneThatCantBeWrittenIsRefused()
        {
            Open();

            // The real browse button is used, so the writability check runs on the chosen path.
            ChooseFolder(output);
            Assert.Equal(output, Find<TextBox>("labelPath").Text);

            // Not even root can create a file in /proc.
            ChooseFolder("/proc");
            // /proc fails the write probe, so a message is shown and the previous path stays in
            // the box.
            Assert.StartsWith("Application doesn't have write rights", WaitForMessage());
            Assert.Equal(output, Find<TextBox>("labelPath").Text);
        }

        private void ChooseFolder(string path)
        {
            Click("buttonBrowseFolder");
            // The chooser's view model is taken from the DataContext of a control in the dialog
            // and driven directly instead of clicking through its list.
            ManagedFileChooserViewModel chooser = (ManagedFileChooserViewModel)WaitForDialog()
                .GetLogicalDescendants().OfType<Control>().First(c => c.DataContext is ManagedFileChooserViewModel).DataContext;
            chooser.Navigate(path);
            chooser.Ok();
            // Runs queued UI work so the chosen path, or the refusal message, has arrived before
            // the asserts.
            Dispatcher.UIThread.RunJobs();
        }

        [AvaloniaFact]
        public void StartDownloadAsksForEachEmptyField()
        {
            Open();
            Click("buttonDownload");
            // Each click reports only the first empty field: in user mode, the key comes before
            // the output path.
            Assert.Equal("Please enter your API key", WaitForMessage());
            Find<TextBox>("textBoxMyKey").Text = "anna-api-key";
            Click("buttonDownload");
            Assert.Equal("Please select the output path", WaitForMessage());

            // In organization mode, the email and organization key are asked for before the
            // still-empty path.
            Find<RadioButton>("radioButtonOrganization").IsChecked = true;
            Click("buttonDownload");
            Assert.Equal("Please enter your email address", WaitForMessage());
            Find<TextBox>("textBoxEmail").Text = "anna@example.com";
            Click("buttonDownload");
            Assert.Equal("Please enter your organization API key", WaitForMessage());

            // While a field is missing, no settings file is written and the button stays usable.
            Assert.False(File.Exists(Path.Combine(SettingsFolder, "settings.bin")));
            Assert.True(Find<Button>("buttonDownload").IsEnabled);
        }
    }
}
