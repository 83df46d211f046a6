// Stand-in for Amazon Cognito's user pool (AWSSDK.CognitoIdentityProvider): the sign-in service. It signs in the one
// local user it is configured with and hands out an unsigned JWT-shaped access token whose "sub" claim is that user's
// id, as Cognito's access tokens carry it; the backend stand-in reads the user from it.
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Amazon.CognitoIdentityProvider.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Amazon.CognitoIdentityProvider
{
    public class LocalCognitoIdentityProvider
    {
        private readonly string _userId;
        private readonly string _email;
        private readonly string _givenName;
        private readonly string _familyName;

        public LocalCognitoIdentityProvider(string userId, string email, string givenName, string familyName)
        {
            _userId = userId;
            _email = email;
            _givenName = givenName;
            _familyName = familyName;
        }

        public Task<AuthenticationResultType> InitiateAuthAsync()
        {
            var claims = new JObject
            {
                ["sub"] = _userId,
                ["email"] = _email,
                ["given_name"] = _givenName,
                ["family_name"] = _familyName,
                ["exp"] = DateTimeOffset.UtcNow.AddHours(1).ToUnixTimeSeconds()
            };
            var token = $"{Encode(new JObject { ["alg"] = "none" })}.{Encode(claims)}.";
            return Task.FromResult(new AuthenticationResultType { AccessToken = token, IdToken = token, RefreshToken = Guid.NewGuid().ToString(), ExpiresIn = 3600 });
        }

        public Task<GetUserResponse> GetUserAsync(string accessToken)
        {
            var claims = ReadClaims(accessToken);
            if (claims?["sub"]?.ToString() != _userId)
            {
                throw new UserNotFoundException("No user holds this access token");
            }
            var attributes = new List<AttributeType>();
            foreach (var property in claims.Properties())
            {
                attributes.Add(new AttributeType { Name = property.Name, Value = property.Value.ToString() });
            }
            return Task.FromResult(new GetUserResponse { Username = _userId, UserAttributes = attributes });
        }

        /// <summary>The claims of an access token this provider handed out, or null for anything else.</summary>
        public static JObject ReadClaims(string accessToken)
        {
            var parts = accessToken?.Split('.');
            if (parts == null || parts.Length < 2)
            {
                return null;
            }
            try
            {
                var payload = parts[1].Replace('-', '+').Replace('_', '/');
                payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
                return JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload)));
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static string Encode(JObject json)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(json.ToString(Formatting.None))).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}
