/*
 * Wraps the Ralnoria API client. Each method builds a fresh client and authentication model, makes
 * one call and returns its RalnoriaResult unchanged.
 */
using System;
using Ralnoria.Api;

namespace Ralnoria.EnvelopeDownloader
{
    public class RalnoriaIntegration
    {
        public RalnoriaResult<UserDetailsApiModel> GetUserDetails(string email,string key)
        {
            RalnoriaApiClient client = GetApiInstance();
            AuthenticationApiModel authDetails=GetAuthentication(email, key);
            return client.GetUserDetails(authDetails);

        }

        public RalnoriaResult<OrganizationUserApiModel[]> GetAllOrganizationUsers(string email, string key)
        {     
            RalnoriaApiClient client = GetApiInstance();
            AuthenticationApiModel authDetails = GetAuthentication(email,key);
            return client.GetOrganizationUsers(authDetails);

        }

        public RalnoriaResult<ItemResultApiModel[]> GetListOfCompletedEnvelopesPerUser(string email, string key)
        {
            RalnoriaApiClient client = GetApiInstance();
            AuthenticationApiModel authDetails = GetAuthentication(email, key);

            // Only envelopes in Completed status are requested.
            return client.GetEnvelopesByStatus(authDetails, EnvelopeStatusTypeApi.Completed);

        }


        public RalnoriaResult<Byte[]> DownloadEnvelope(string email,string key, string envelopeId)
        {
            RalnoriaApiClient client = GetApiInstance();
            AuthenticationApiModel authDetails = GetAuthentication(email, key);
            // Sets UserEmail to the raw email again, so a whitespace-only value is sent as is
            // rather than as the empty string GetAuthentication gave.
            authDetails.UserEmail = email;
            return client.DownloadEnvelopeCompletedDocuments(authDetails,envelopeId);

        }

        /// <summary>
        /// The key always comes from ApplicationContext.UserKey, not from the key parameter; a
        /// null, empty or whitespace email becomes an empty UserEmail.
        /// </summary>
        AuthenticationApiModel GetAuthentication(string email, string key)
        {
            if (string.IsNullOrWhiteSpace(email))
            {
                return new AuthenticationApiModel() { Key = ApplicationContext.UserKey.Key, UserEmail = String.Empty };
            }
            return new AuthenticationApiModel() { Key = ApplicationContext.UserKey.Key, UserEmail = email };
        }

        RalnoriaApiClient GetApiInstance()
        {
           
             // Building a client for each call picks up the current ApiRootUrl every time.
             return new RalnoriaApiClient(360000, ApplicationContext.ApiRootUrl);
         
        }
    }
}
