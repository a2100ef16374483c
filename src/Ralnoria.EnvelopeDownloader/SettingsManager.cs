/*
 * Persists the settings and the downloaded-envelope list under the user's application data folder.
 * Settings go to settings.bin as JSON, encrypted with TripleDES through CipherUtility using the
 * fixed key and salt below. The envelope list goes to a plain JSON file named envelopes. Every
 * method logs errors instead of throwing, and the load methods fall back to null or an empty list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using Newtonsoft.Json;

namespace Ralnoria.EnvelopeDownloader
{
    public static class SettingsManager
    {
        /// <summary>
        /// Key and salt feed CipherUtility's derivation; changing either leaves an existing
        /// settings.bin undecryptable, so LoadSettings would return null.
        /// </summary>
        private const string SettingsKey = "REPLACE_WITH_SETTINGS_KEY";

        private const string SettingsSalt = "REPLACE_WITH_SETTINGS_SALT";
  

        /// <summary>
        /// Returns null when the file is missing or cannot be read, decrypted or parsed.
        /// </summary>
        public static PersistedSettings LoadSettings()
        {
            string fileName = GetSettingsPath() + $"{Path.DirectorySeparatorChar}settings.bin";
            if (!File.Exists(fileName))
            {
                return null;
            }

            try
            {
                string text = File.ReadAllText(fileName);
                return JsonConvert.DeserializeObject<PersistedSettings>(new CipherUtility().Decrypt<TripleDESCryptoServiceProvider>(text, SettingsKey, SettingsSalt));
            }
            catch (Exception e)
            {
                ApplicationContext.Log.Error(e);
                return null;
            }
        }

        /// <summary>
        /// Overwrites settings.bin; failures are only logged, so callers get no signal that saving
        /// failed.
        /// </summary>
        public static void SaveSettings(PersistedSettings settings)
        {
            try
            {
                string plain = JsonConvert.SerializeObject(settings);
                string encrypted = new CipherUtility().Encrypt<TripleDESCryptoServiceProvider>(plain, SettingsKey, SettingsSalt);
                File.WriteAllText(GetSettingsPath() + $"{Path.DirectorySeparatorChar}settings.bin", encrypted);
            }
            catch (Exception e)
            {
                ApplicationContext.Log.Error(e);
            }
        }

        public static void LoadEnvelopeList()
        {
            // Reset first, so a missing or unreadable file leaves an empty list instead of a stale
            // one.
            ApplicationContext.AlreadyDownloadedEnvelopes= new List<string>();
            string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                    $"{Path.DirectorySeparatorChar}RalnoriaEnvelopeDownloader{Path.DirectorySeparatorChar}envelopes";
            if (!File.Exists(path))
            {
                ApplicationContext.Log.Info("No envelope list file found");
                return;
            }
            try
            {
                string text = File.ReadAllText(path);
                ApplicationContext.AlreadyDownloadedEnvelopes= JsonConvert.DeserializeObject<List<string>>(text);
            }
            catch (Exception e)
            {
                ApplicationContext.Log.Error(e);
                
            }
        }

        public static void SaveEnvelopeList()
        {
            try
            {
                // Builds the same folder path as GetSettingsPath but does not create the folder.
                string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                              $"{Path.DirectorySeparatorChar}RalnoriaEnvelopeDownloader{Path.DirectorySeparatorChar}envelopes";
                string plain = JsonConvert.SerializeObject(ApplicationContext.AlreadyDownloadedEnvelopes);
                File.WriteAllText(path, plain);
            }
            catch (Exception e)
            {
                ApplicationContext.Log.Error(e);
            }
        }
        /// <summary>
        /// Creates the folder when it is missing. If that fails, the path is still returned, and
        /// the later file access fails inside its caller's catch.
        /// </summary>
        private static string GetSettingsPath()
        {
            var path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            path = path + Path.DirectorySeparatorChar.ToString() + "RalnoriaEnvelopeDownloader";

            if (!Directory.Exists(path))
            {
                try
                {
                    Directory.CreateDirectory(path);
                }
                catch (Exception e)
                {
                    ApplicationContext.Log.Error(e);
                }
            }

            return path;
        }
        
    }
}
