/*
 * Main window of a desktop tool that collects an API key and an output folder, saves them, and
 * starts a download. The key is entered alone in user mode, or with an email in organization mode.
 * On open, it loads saved settings and the envelope list into the shared ApplicationContext, then
 * fills the form from ApplicationContext.UserKey. A download click checks the fields, replaces
 * UserKey with a new settings object, saves it, disables input and calls EnvelopeDownloader.Start
 * with the chosen mode. UnblockUIElements is public, so code outside the window can re-enable
 * input. Exceptions from loading, folder choice, help and log opening are logged rather than
 * shown.
 */
using System;
using System.Diagnostics;
using System.IO;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using ThingLing.Controls;

namespace Ralnoria.EnvelopeDownloader
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Sets the title from the shared version constant; the form itself is filled later, when
        /// the window opens.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            this.Title = "Ralnoria Envelope Downloader v" + ApplicationContext.VERSION;

        }

        private void Window_OnOpened(object sender, EventArgs e)
        {
            // Loading must come first because SetInitialUIState reads ApplicationContext.UserKey,
            // which only LoadSavedSettings sets here.
            LoadSavedSettings();
            SetInitialUIState();
        }

        private void ButtonDownload_OnClick(object sender, RoutedEventArgs e)
        {
            StartDownload();
        }

        private void ButtonBrowseFolder_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // ChooseFolder awaits the dialog, so this catch covers only what throws before its
                // first await.
                ChooseFolder();
            }
            catch (Exception ex)
            {
                ApplicationContext.Log.Error(ex);
               
            }

        }

        /// <summary>
        /// Checking and unchecking the organization radio button swap which field panel is visible,
        /// so exactly one of the two panels shows.
        /// </summary>
        private void RadioButtonOrganization_OnChecked(object sender, RoutedEventArgs e)
        {
            this.panelUser.IsVisible = false;
            this.panelOrganization.IsVisible = true;
        }
        private void RadioButtonOrganization_OnUnchecked(object sender, RoutedEventArgs e)
        {
            this.panelUser.IsVisible = true;
            this.panelOrganization.IsVisible = false;
        }


        private void ButtonHelp_OnClick(object sender, RoutedEventArgs e)
        {
            ShowHelpPage();
        }

        private void ButtonLog_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenLogFile();
            }
            catch (Exception ex)
            {
                ApplicationContext.Log.Error(ex);

            }
        }

        private void ShowHelpPage()
        {
            try
            {
                ApplicationUtilities.OpenBrowser("https://ralnoria.com/docs/EnvelopeDownloader.htm");
            }
            catch (Exception ex)
            {
                ApplicationContext.Log.Error(ex);
            }
        }

        /// <summary>
        /// Disables the buttons and only the key fields of the mode that is checked, then shows the
        /// status panel while the download runs.
        /// </summary>
        private void BlockUIElements()
        {
            this.buttonBrowseFolder.IsEnabled = false;
            this.buttonDownload.IsEnabled = false;
            this.buttonHelp.IsEnabled = false;
            if (this.radioButtonUser.IsChecked.Value)
            {
                this.textBoxMyKey.IsEnabled = false;
            }
            if (this.radioButtonOrganization.IsChecked.Value)
            {
                this.textBoxEmail.IsEnabled = false;
                this.textBoxOrganizationKey.IsEnabled = false;
            }
            this.panelStatus.IsVisible = true;

        }

        /// <summary>
        /// Undoes BlockUIElements by checking the radio buttons in the same way, so it re-enables
        /// the fields of whichever mode is checked at call time.
        /// </summary>
        public void UnblockUIElements()
        {
            this.buttonBrowseFolder.IsEnabled = true;        
            this.buttonDownload.IsEnabled = true;
            this.buttonHelp.IsEnabled = true;

            if (this.radioButtonUser.IsChecked.Value)
            {
                this.textBoxMyKey.IsEnabled = true;
            }
            if (this.radioButtonOrganization.IsChecked.Value)
            {
                this.textBoxEmail.IsEnabled = true;
                this.textBoxOrganizationKey.IsEnabled = true;
            }
            this.panelStatus.IsVisible = false;
        }

        private async void ChooseFolder()
        {
            OpenFolderDialog folderDialog = new OpenFolderDialog();
            folderDialog.Title = "Choose Output Folder";
            // The result is the chosen path; null or blank means no folder was picked, and
            // labelPath then keeps its previous text.
            var result = await folderDialog.ShowAsync(this);
            if (!string.IsNullOrWhiteSpace(result))
            {
                // The path is rejected before it reaches labelPath, so StartDownload only ever
                // sees a folder that passed this write check or one restored from settings.
                if (!ApplicationUtilities.IsDirectoryWritable(result,false))
                {
                    ApplicationUtilities.ShowInformationMessage("Application doesn't have write rights to the selected path. Please choose path where the application can write to");
                    return;
                }

                this.labelPath.Text = result;
            }

        }

        /// <summary>
        /// With no saved settings, only the organization panel is hidden and the default radio
        /// state is left alone.
        /// </summary>
        private void SetInitialUIState()
        {
            //when there is no settings file
            if (ApplicationContext.UserKey == null)
            {
                this.panelOrganization.IsVisible = false;
                return;
            }


            //if there was something before
            if (string.IsNullOrEmpty(ApplicationContext.UserKey.Email))
            {
                // An empty Email is what marks user mode. StartDownload saves Email as
                // string.Empty in user mode, so a saved key "k" with no email restores
                // textBoxMyKey = "k".
                this.radioButtonUser.IsChecked = true;
                this.panelUser.IsVisible = true;
                this.panelOrganization.IsVisible = false;

                this.textBoxMyKey.Text = ApplicationContext.UserKey.Key;

            }
            else
            {
                this.radioButtonOrganization.IsChecked = true;
                this.panelOrganization.IsVisible = true;
                this.panelUser.IsVisible = false;

                this.textBoxEmail.Text = ApplicationContext.UserKey.Email;
                this.textBoxOrganizationKey.Text = ApplicationContext.UserKey.Key;
            }
            this.labelPath.Text=ApplicationContext.UserKey.Path;
        }

        private void LoadSavedSettings()
        {
            try
            {
                var savedSettings = SettingsManager.LoadSettings();
                // A null result leaves UserKey unchanged, so a first run keeps UserKey null and
                // SetInitialUIState takes its early return.
                if (savedSettings != null)
                {
                    ApplicationContext.UserKey = savedSettings;
                    // This flag makes EnvelopeDownloader check the user's details before downloading.
                    ApplicationContext.IsUserKeyLoadedFromDisk = true;
                }

                // The envelope list is loaded even when there are no saved settings; any exception
                // from either load is only logged.
                SettingsManager.LoadEnvelopeList();
            }
            catch (Exception ex)
            {
                ApplicationContext.Log.Error(ex);
            }
        }

        /// <summary>
        /// Checks in order (key, or email then organization key, then path) and stops at the first
        /// missing value with a message, so nothing is saved or started on invalid input.
        /// </summary>
        private void StartDownload()
        {
            bool isOrganizationMode = false;
            if (this.radioButtonUser.IsChecked.Value)
            {
                if (string.IsNullOrWhiteSpace(textBoxMyKey.Text))
                {
                    ApplicationUtilities.ShowInformationMessage("Please enter your API key");
                    return;
                }
            }
            else
            {
                isOrganizationMode = true;

                if (string.IsNullOrWhiteSpace(textBoxEmail.Text))
                {
                    ApplicationUtilities.ShowInformationMessage("Please enter your email address");
                    return;
                }

                if (string.IsNullOrWhiteSpace(textBoxOrganizationKey.Text))
                {
                    ApplicationUtilities.ShowInformationMessage("Please enter your organization API key");
                    return;
                }

            }

            if (string.IsNullOrWhiteSpace(labelPath.Text))
            {
                ApplicationUtilities.ShowInformationMessage("Please select the output path");
                return;
            }

            // UserKey is built from the form and saved each time, also when settings came from disk.
            if (isOrganizationMode)
            {
                ApplicationContext.UserKey = new PersistedSettings()
                {
                    Key= textBoxOrganizationKey.Text,
                    Email= textBoxEmail.Text,
                    Path=labelPath.Text,
                };
            }
            else
            {
                ApplicationContext.UserKey = new PersistedSettings()
                {
                    Key = textBoxMyKey.Text,
                    Email =  string.Empty,
                    Path = labelPath.Text,
                };

            }

            // Saving happens before the UI is blocked and the download starts, so the settings
            // persist even if the download later fails.
            SettingsManager.SaveSettings(ApplicationContext.UserKey);


            // Input is locked before Start so the fields and buttons cannot change while the
            // download uses UserKey.
            BlockUIElements();


            EnvelopeDownloader.Start(isOrganizationMode);

        }

        private void OpenLogFile()
        {
            // On Windows, CommonApplicationData is usually C:\ProgramData, giving
            // C:\ProgramData\RalnoriaEnvelopeDownloader\Logs\log.txt.
            ProcessStartInfo startInfo = new ProcessStartInfo(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                                                              Path.DirectorySeparatorChar + "RalnoriaEnvelopeDownloader" +
                                                              Path.DirectorySeparatorChar + "Logs" +
                                                              Path.DirectorySeparatorChar + "log.txt")
            {
                Verb = "open",
                UseShellExecute = true,
            };
            // UseShellExecute makes the operating system open the log with its default handler for
            // text files.
            Process.Start(startInfo);
        }


    }
}
