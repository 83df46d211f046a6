using System;
using System.Linq;
using System.Threading.Tasks;
using Amazon.CognitoIdentityProvider;
using GarmeDor;
using GarmeDor.models.ValueObjects;
using JalvorixSession.models;

namespace StudioRuntimes.Login
{
    /// <summary>
    /// Signs the user in with the sign-in service and hands the access token to the backend clients, which send it
    /// with every request from then on.
    /// </summary>
    public class LoginAPI : ILoginAPI
    {
        private EventHandler _onUserLoginSuccess;

        /// <summary>
        /// Raised when the user has signed in; a handler added after that is called on the next frame, once the scene of the
        /// panel that woke later is awake (as a sign-in after it woke would reach it), if it is still added then.
        /// </summary>
        public event EventHandler onUserLoginSuccess
        {
            add
            {
                _onUserLoginSuccess += value;
                if (isSignedIn)
                {
                    AsyncThread.RunOnMainThreadIfStillAdded(() => _onUserLoginSuccess, value, () => value(this, EventArgs.Empty));
                }
            }
            remove => _onUserLoginSuccess -= value;
        }

        private readonly LocalCognitoIdentityProvider _identityProvider;
        private readonly AppSyncClient[] _clients;

        public StudioUser user { get; private set; }
        public bool isSignedIn => user != null;

        public LoginAPI(LocalCognitoIdentityProvider identityProvider, params AppSyncClient[] clients)
        {
            _identityProvider = identityProvider;
            _clients = clients;
        }

        public async Task SignIn()
        {
            var tokens = await _identityProvider.InitiateAuthAsync();
            var signedInUser = await _identityProvider.GetUserAsync(tokens.AccessToken);
            string Attribute(string name) => signedInUser.UserAttributes.FirstOrDefault(attribute => attribute.Name == name)?.Value;

            foreach (var client in _clients)
            {
                client.SetCognitoHeader(tokens.AccessToken);
            }
            user = new StudioUser
            {
                userId = new UserId(signedInUser.Username),
                email = Attribute("email"),
                given_name = Attribute("given_name"),
                family_name = Attribute("family_name")
            };
            _onUserLoginSuccess?.Invoke(this, EventArgs.Empty);
        }
    }
}
