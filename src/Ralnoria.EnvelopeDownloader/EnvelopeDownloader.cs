/*
 * Downloads completed envelopes on a background thread, for one account or for every user of an
 * organization. Start optionally checks the stored key and builds the list of user emails.
 * DownloadEnvelopes then fetches each user's completed envelopes through RalnoriaIntegration,
 * skips ids already in ApplicationContext.AlreadyDownloadedEnvelopes and writes the rest as zip
 * files. Progress labels and messages are posted to the UI thread. The static counter of new files
 * is reset for each run and read by ShowResult for the final message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Avalonia.Controls;
using Avalonia.Threading;
using Ralnoria.Api;

namespace Ralnoria.EnvelopeDownloader
{
    public class EnvelopeDownloader
    {

        /// <summary>
        /// Error code the API returns for rejected credentials; GetUserDetails matches it to show
        /// the invalid-key message.
        /// </summary>
        public const int API_ERROR_CODE_INVALID_AUTHENTICATION = 3;
        public const string  API_MESSAGE_INVALID_AUTHENTICATION = "Invalid authentication details provided. If credentials are correct, please make sure the email address is validated";  
        /// <summary>
        /// Number of envelopes saved during the current run; reset in Start and read by ShowResult.
        /// </summary>
        private static int counter = 0;
        /// <summary>
        /// One shared integration instance; it has no fields, and each of its calls builds a new
        /// client.
        /// </summary>
        private static RalnoriaIntegration integration=new RalnoriaIntegration();
        /// <summary>
        /// Milliseconds to wait after each attempted download, here thirty seconds.
        /// </summary>
        private const int TIMEOUT_BETWEEN_DOWNLOADS = 30 * 1000;

        public static void Start(bool isOrganization)
        {
            // The work runs off the UI thread; all control access below is posted to
            // Dispatcher.UIThread rather than done directly.
            new Thread(() =>
            {
                try
                {
                    ApplicationContext.Log.Info($"Starting envelope download, OrganizationDownload : {isOrganization}");
                    bool isForAllEnvelopeUsers = false;
                    counter = 0;
                    // Settings loaded from disk are checked against the API first. On failure
                    // GetUserDetails has already shown a message, and the return still runs the
                    // finally block.
                    if (ApplicationContext.IsUserKeyLoadedFromDisk)
                    {
                        if (!GetUserDetails())
                        {
                            return;
                        }
                    }

                    List<string> users = new List<string>();
                    
                    if (isOrganization)
                    {
                        RalnoriaResult<OrganizationUserApiModel[]> organizationUsers =
                            integration.GetAllOrganizationUsers(ApplicationContext.UserKey.Email, ApplicationContext.UserKey.Key);

                        if (!organizationUsers.IsSuccessful)
                        {
                            ApplicationContext.Log.Error( $"GetOrganizationUsers failed,  code : {organizationUsers.ErrorCode}, message : '{organizationUsers.ErrorMessage}' ");
                            Dispatcher.UIThread.Post(() => { ApplicationUtilities.ShowInformationMessage("Please make sure the entered email address and organization key values are correct"); });
                            return;
                        }
                        // Organization mode downloads for each member email, so the progress
                        // labels name the user.
                        users.AddRange(organizationUsers.Result.Select(s => s.Email));
                        isForAllEnvelopeUsers = true;

                    }
                    else
                    {
                        ApplicationContext.Log.Info("Envelope download will run for single user");
                        // A single empty email stands for the account itself; GetAuthentication
                        // sends an empty UserEmail with the stored key.
                        users.Add(String.Empty);
                    }

                    DownloadEnvelopes(isForAllEnvelopeUsers, users);

                    ShowResult();

                }
                catch (Exception e)
                {
                    ApplicationContext.Log.Error(e);
                }
                finally
                {
                    // Runs on every exit, including early returns and exceptions, so the main
                    // window's controls are always unblocked.
                    Dispatcher.UIThread.Post(() => ApplicationUtilities.GetMainWindow().UnblockUIElements());
                }
            }).Start();
        }

        /// <summary>
        /// Validates the stored email and key. Returns false after posting a message chosen by
        /// error code, or a connection message if the call throws.
        /// </summary>
        static bool GetUserDetails()
        {
            try
            {
                RalnoriaResult<UserDetailsApiModel> details = integration.GetUserDetails(ApplicationContext.UserKey.Email, ApplicationContext.UserKey.Key);

                if (details.IsSuccessful)
                {
                    ApplicationContext.Log.Info( $"Request to {nameof(RalnoriaIntegration.GetUserDetails)} was successfull, user is {details.Result.FirstName} {details.Result.LastName} ");
                    return true;
                }

                ApplicationContext.Log.Error($"Request to {nameof(RalnoriaIntegration.GetUserDetails)} failed, code : {details.ErrorCode}, message : '{details.ErrorMessage}' ");

                bool isHandled = false;

                if (details.ErrorCode == 1)
                {
                    isHandled = true;
                    Dispatcher.UIThread.Post(() => ApplicationUtilities.ShowInformationMessage("Sorry but API access is allowed only for paid Ralnoria accounts. Please download your envelopes directly from ralnoria.com "));
                }


                if (details.ErrorCode == API_ERROR_CODE_INVALID_AUTHENTICATION)
                {
                    isHandled = true;
                    Dispatcher.UIThread.Post(() => ApplicationUtilities.ShowInformationMessage("Invalid API key entered, please enter a valid key"));
                }

                // Code 1 and the invalid-authentication code each have their own message; any
                // other code gets the generic one.
                if (!isHandled)
                {
                    Dispatcher.UIThread.Post(() => ApplicationUtilities.ShowInformationMessage("Request failed, please check entered data and retry"));

                }
                return false;
            }
            catch (Exception e)
            {

                ApplicationContext.Log.Error(e);
                Dispatcher.UIThread.Post(() => ApplicationUtilities.ShowInformationMessage("Request failed, please check entered data and your internet connection. Retry afterwards"));
                return false;
            }
        }

        /// <summary>
        /// Works through the users in order; a failed or empty envelope list for one user is logged
        /// and skipped without ending the run.
        /// </summary>
        static void DownloadEnvelopes(bool isForAllEnvelopeUsers, List<string> users)
        {
            foreach (var email in users)
            {
                ApplicationContext.Log.Info( $"Obtaining completed envelopes for '{email}' ");
                // Each foreach iteration has its own email variable, so the posted lambda shows
                // the user that was current when it was queued.
                Dispatcher.UIThread.Post(() =>
                {
                    if (isForAllEnvelopeUsers)
                        ApplicationUtilities.GetMainWindow().labelCurrentEnvelope.Content = $"Obtaining completed envelopes for '{email}'";
                    else
                        ApplicationUtilities.GetMainWindow().labelCurrentEnvelope.Content = "Obtaining completed envelopes";
                    });

                // The email picks whose envelopes are listed; the key always comes from the stored
                // settings.
                RalnoriaResult<ItemResultApiModel[]> envelopes = integration.GetListOfCompletedEnvelopesPerUser(email, ApplicationContext.UserKey.Key);

                if (!envelopes.IsSuccessful)
                {
                    ApplicationContext.Log.Error($"{nameof(RalnoriaIntegration.GetListOfCompletedEnvelopesPerUser)} failed with code '{envelopes.ErrorCode}', message '{envelopes.ErrorMessage}' ");
                    continue;
                }

                if (!envelopes.Result.Any())
                    continue;

                foreach (var envelope in envelopes.Result)
                {
                    // Already-saved ids are skipped without the pause, so rerunning after a
                    // partial run only waits on new envelopes.
                    if (ApplicationContext.AlreadyDownloadedEnvelopes.Contains(envelope.Id.ToString()))
                    {
                        ApplicationContext.Log.Info( $"Envelope '{envelope.Id.ToString()}' was already downloaded, skipping it");
                        continue;
                    }

                    Dispatcher.UIThread.Post(() => { ApplicationUtilities.GetMainWindow().labelCurrentEnvelope.Content = $"Downloading '{envelope.Name}'"; });

                    try
                    {
                        RalnoriaResult<byte[]> result = integration.DownloadEnvelope(email, ApplicationContext.UserKey.Key, envelope.Id.ToString());
                        if (result.IsSuccessful)
                        {
                            // Saves as <Path>/<id>.zip; an existing file of the same name is
                            // overwritten.
                            File.WriteAllBytes( $"{ApplicationContext.UserKey.Path}{Path.DirectorySeparatorChar}{envelope.Id.ToString()}.zip", result.Result);
                            counter++;
                            // The id is recorded and the list saved after every file, so a later
                            // failure or a closed app keeps the earlier progress.
                            ApplicationContext.AlreadyDownloadedEnvelopes.Add(envelope.Id.ToString());
                            SettingsManager.SaveEnvelopeList();
                        }
                        else
                        {
                            ApplicationContext.Log.Error( $"Failed to download file for envelope '{envelope.Id.ToString()}', error code : {result.ErrorCode.ToString()}, message : {result.ErrorMessage} ");
                        }
                    }
                    catch (Exception e)
                    {
                        ApplicationContext.Log.Error($"Failed to download file for envelope '{envelope.Id.ToString()}'",e);
                    }

                    // Sleeps after successes and failures alike; three new envelopes mean at least
                    // ninety seconds of waiting.
                    Thread.Sleep(TIMEOUT_BETWEEN_DOWNLOADS);
                }
            }
        }



        /// <summary>
        /// Saves the list once more when anything was downloaded, then posts a count such as
        /// "Download done, 2 new envelopes were downloaded".
        /// </summary>
        static void ShowResult()
        {
            if (counter > 0)
            {
                try
                {
                    SettingsManager.SaveEnvelopeList();

                }
                catch (Exception e)
                {
                    ApplicationContext.Log.Error("Error updating envelope list", e);
                }

                Dispatcher.UIThread.Post(() => ApplicationUtilities.ShowInformationMessage($"Download done, {counter} new envelopes were downloaded"));
                return;
            }

            Dispatcher.UIThread.Post(() => ApplicationUtilities.ShowInformationMessage($"Download done, no new completed envelopes were downloaded"));

        }

    }
}
