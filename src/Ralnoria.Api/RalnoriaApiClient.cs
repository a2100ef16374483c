/*
 * Typed wrappers over a JSON-over-HTTP API. Each public method packs its arguments into an
 * anonymous object and passes it to Call with its own name. The property names of that object
 * become the JSON field names. Call posts synchronously and parses the reply into the typed
 * result. One HttpClient lives as long as the instance, so all calls share its timeout.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;

namespace Ralnoria.Api
{
	/// <summary>
	/// Each call is one HTTP POST of its arguments in JSON to {apiRootUrl}/{method name}, answered by a
	/// RalnoriaResult in JSON. The timeout is in milliseconds.
	/// </summary>
	public class RalnoriaApiClient
	{
		private readonly HttpClient client;
		private readonly string apiRootUrl;

		public RalnoriaApiClient(int timeout, string apiRootUrl)
		{
			this.client = new HttpClient() { Timeout = TimeSpan.FromMilliseconds(timeout) };
			// Trimming lets a root given with a trailing slash still yield one slash before the
			// method name.
			this.apiRootUrl = apiRootUrl.TrimEnd('/');
		}

		public RalnoriaResult<UserDetailsApiModel> GetUserDetails(AuthenticationApiModel authentication)
		{
			// nameof ties the route to the method name, so renaming a method changes the URL it
			// posts to.
			return Call<UserDetailsApiModel>(nameof(GetUserDetails), new { authentication });
		}

		public RalnoriaResult<OrganizationUserApiModel[]> GetOrganizationUsers(AuthenticationApiModel authentication)
		{
			return Call<OrganizationUserApiModel[]>(nameof(GetOrganizationUsers), new { authentication });
		}

		public RalnoriaResult<ItemResultApiModel[]> GetEnvelopesByStatus(AuthenticationApiModel authentication, EnvelopeStatusTypeApi status)
		{
			return Call<ItemResultApiModel[]>(nameof(GetEnvelopesByStatus), new { authentication, status });
		}

		public RalnoriaResult<byte[]> DownloadEnvelopeCompletedDocuments(AuthenticationApiModel authentication, string envelopeId)
		{
			// The zipped documents come back as a byte array, which Newtonsoft reads from a base64
			// string in the JSON.
			return Call<byte[]>(nameof(DownloadEnvelopeCompletedDocuments), new { authentication, envelopeId });
		}

		private RalnoriaResult<T> Call<T>(string method, object arguments)
		{
			HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, $"{apiRootUrl}/{method}")
			{
				Content = new StringContent(JsonConvert.SerializeObject(arguments), Encoding.UTF8, "application/json")
			};
			// A non-2xx status throws HttpRequestException before any body is read. A timeout or
			// connection failure throws from Send. So only errors carried inside a RalnoriaResult
			// come back as a return value.
			using (HttpResponseMessage response = client.Send(request).EnsureSuccessStatusCode())
			using (StreamReader reader = new StreamReader(response.Content.ReadAsStream()))
			{
				return JsonConvert.DeserializeObject<RalnoriaResult<T>>(reader.ReadToEnd());
			}
		}
	}
}
