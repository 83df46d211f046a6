/*
 * Starts a local backend server on a free port and initializes the program's static team services
 * against it with a fixed local user. Each test creates its own fixture, calls SignIn, and
 * disposes it to release the API client and the server. ExecuteAs lets a test act on the backend
 * as a different user.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Amazon.CognitoIdentityProvider;
using GarmeDor;
using GarmeDor.models.auth;
using Jalvorix.Configuration;
using Newtonsoft.Json.Linq;
using Serilog;
using Stubs.Servers;
using Xunit;

namespace Studio2.Tests.Team
{
    /// <summary>
    /// Tests in this collection share StudioRuntimeUnity's static state, so the collection is not
    /// run in parallel with other collections.
    /// </summary>
    [CollectionDefinition(NAME, DisableParallelization = true)]
    public class TeamBackendCollection
    {
        public const string NAME = "Team backend";
    }

    /// <summary>A backend stand-in on a free port and the program's team services created against it.</summary>
    internal sealed class TeamBackendFixture : IDisposable
    {
        public const string LOCAL_USER_ID = "user-ada";

        private readonly RmpPublicApi _publicApi = new RmpPublicApi(new LoggerConfiguration().CreateLogger(), AuthEnvironment.Production, new ResiliencePolicy());

        public BackendServer Server { get; }
        public TeamOperations Teams => Server.Operations<TeamOperations>();
        public MotionLibraryOperations Library => Server.Operations<MotionLibraryOperations>();

        public TeamBackendFixture()
        {
            // Binding to port 0 makes the system choose a free port. The listener is stopped so
            // the server can bind that same port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Server = new BackendServer(port);
            Server.Start();

            // The settings supply the local user's id, email and names. LOCAL_USER_ID is also how
            // tests add this user to other teams.
            StudioRuntimeUnity.InitializeTeamServices(AuthEnvironment.Production, new Settings(new Dictionary<string, object>
            {
                ["LocalUser.UserId"] = LOCAL_USER_ID,
                ["LocalUser.Email"] = "ada@example.org",
                ["LocalUser.GivenName"] = "Ada",
                ["LocalUser.FamilyName"] = "Lovelace"
            }), _publicApi);
        }

        public Task SignIn() => StudioRuntimeUnity.SignInAndLoadTeamData();

        /// <summary>Runs an operation on the backend as another user of the sign-in service.</summary>
        public JObject ExecuteAs(string userId, string query, JObject variables)
        {
            // Signs the given user in through the local identity provider, blocking on the result.
            // The query is then sent with that user's access token, so the backend treats it as
            // coming from them.
            var token = new LocalCognitoIdentityProvider(userId, $"{userId}@example.org", userId, "").InitiateAuthAsync().Result.AccessToken;
            return Server.Execute(query, variables, token);
        }

        public void Dispose()
        {
            _publicApi.Dispose();
            Server.Dispose();
        }

        private sealed class Settings : ISettings
        {
            private readonly Dictionary<string, object> _values;

            public Settings(Dictionary<string, object> values)
            {
                _values = values;
            }

            /// <summary>
            /// Returns the stored value cast to T, or defaultValue when the key is missing. The
            /// cast requires the stored object to be of type T.
            /// </summary>
            public T GetValue<T>(string key, T defaultValue = default)
            {
                return _values.TryGetValue(key, out var value) ? (T)value : defaultValue;
            }
        }
    }
}
