// Stand-in for the Ralnoria API server, which can't be had here. It answers the four calls of
// Ralnoria.Api.RalnoriaApiClient (a POST to {root}/{method name} with a JSON body, answered by a
// RalnoriaResult in JSON) from a data folder: data.json (organizations, users, envelopes) and, for
// each envelope, a folder named by its id that holds its documents.
// API access is for paid accounts only: every account starts unpaid and is answered with error 1;
// only MarkPaid, called by a test that hosts this server in its own process, makes one paid.
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Ralnoria.Api;

namespace Ralnoria.ApiServer
{
    public class RalnoriaApiServer
    {
        private const string MESSAGE_INVALID_AUTHENTICATION = "Invalid authentication details provided. If credentials are correct, please make sure the email address is validated";

        private readonly string dataFolder;
        private readonly Data data;
        private readonly HashSet<string> paidAccounts = new HashSet<string>();

        public WebApplication Host { get; }

        public static void Main(string[] args)
        {
            new RalnoriaApiServer(args[0], args.Length > 1 ? args[1] : "http://127.0.0.1:5080").Host.Run();
        }

        public RalnoriaApiServer(string dataFolder, string url)
        {
            this.dataFolder = dataFolder;
            data = JsonConvert.DeserializeObject<Data>(File.ReadAllText(Path.Combine(dataFolder, "data.json")));
            WebApplicationBuilder builder = WebApplication.CreateBuilder();
            builder.WebHost.UseUrls(url);
            Host = builder.Build();
            Host.MapPost("/{method}", async (string method, HttpRequest request) =>
            {
                string body = await new StreamReader(request.Body).ReadToEndAsync();
                object answer = Answer(method, JsonConvert.DeserializeObject<Call>(body));
                return Results.Text(JsonConvert.SerializeObject(answer), "application/json");
            });
        }

        public void MarkPaid(string email)
        {
            paidAccounts.Add(email);
        }

        private object Answer(string method, Call call)
        {
            User user = Authenticate(call?.Authentication);
            if (user == null)
            {
                return Error(3, MESSAGE_INVALID_AUTHENTICATION);
            }
            if (!paidAccounts.Contains(user.Email))
            {
                return Error(1, "API access is allowed only for paid accounts");
            }

            switch (method)
            {
                case nameof(RalnoriaApiClient.GetUserDetails):
                    return Success(new UserDetailsApiModel { FirstName = user.FirstName, LastName = user.LastName });
                case nameof(RalnoriaApiClient.GetOrganizationUsers):
                    return Success(data.Users.Where(u => u.Organization == user.Organization)
                        .Select(u => new OrganizationUserApiModel { Email = u.Email }).ToArray());
                case nameof(RalnoriaApiClient.GetEnvelopesByStatus):
                    return Success(Envelopes(user, call.Status.ToString())
                        .Select(e => new ItemResultApiModel { Id = e.Id, Name = e.Name }).ToArray());
                case nameof(RalnoriaApiClient.DownloadEnvelopeCompletedDocuments):
                    Envelope envelope = Envelopes(user, EnvelopeStatusTypeApi.Completed.ToString())
                        .FirstOrDefault(e => e.Id.ToString() == call.EnvelopeId);
                    return envelope == null ? Error(2, "No completed envelope of this user has that id") : Success(Zip(envelope));
                default:
                    return Error(2, $"Unknown method '{method}'");
            }
        }

        // Without a UserEmail the Key is the user's own API key; with one, it is the key of that
        // user's organization.
        private User Authenticate(AuthenticationApiModel authentication)
        {
            if (string.IsNullOrEmpty(authentication?.Key))
            {
                return null;
            }
            if (string.IsNullOrEmpty(authentication.UserEmail))
            {
                return data.Users.FirstOrDefault(u => u.Key == authentication.Key);
            }
            return data.Users.FirstOrDefault(u => u.Email == authentication.UserEmail &&
                data.Organizations.Any(o => o.Name == u.Organization && o.Key == authentication.Key));
        }

        private IEnumerable<Envelope> Envelopes(User user, string status)
        {
            return data.Envelopes.Where(e => e.Owner == user.Email && e.Status == status);
        }

        private byte[] Zip(Envelope envelope)
        {
            MemoryStream buffer = new MemoryStream();
            using (ZipArchive zip = new ZipArchive(buffer, ZipArchiveMode.Create))
            {
                foreach (string file in Directory.GetFiles(Path.Combine(dataFolder, envelope.Id.ToString())))
                {
                    zip.CreateEntryFromFile(file, Path.GetFileName(file));
                }
            }
            return buffer.ToArray();
        }

        private static RalnoriaResult<T> Success<T>(T result)
        {
            return new RalnoriaResult<T>(result, null, true, 0);
        }

        private static RalnoriaResult<object> Error(int code, string message)
        {
            return new RalnoriaResult<object>(null, message, false, code);
        }

        private class Call
        {
            public AuthenticationApiModel Authentication { get; set; }
            public EnvelopeStatusTypeApi Status { get; set; }
            public string EnvelopeId { get; set; }
        }

        private class Data
        {
            public List<Organization> Organizations { get; set; }
            public List<User> Users { get; set; }
            public List<Envelope> Envelopes { get; set; }
        }

        private class Organization
        {
            public string Name { get; set; }
            public string Key { get; set; }
        }

        private class User
        {
            public string Email { get; set; }
            public string FirstName { get; set; }
            public string LastName { get; set; }
            public string Key { get; set; }
            public string Organization { get; set; }
        }

        private class Envelope
        {
            public System.Guid Id { get; set; }
            public string Name { get; set; }
            public string Owner { get; set; }
            public string Status { get; set; }
        }
    }
}
