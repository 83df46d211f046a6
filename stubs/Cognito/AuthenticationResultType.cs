// Stand-in for the AWS SDK's Amazon Cognito Identity Provider (AWSSDK.CognitoIdentityProvider): the tokens of a sign-in.
namespace Amazon.CognitoIdentityProvider.Model
{
    public class AuthenticationResultType
    {
        public string AccessToken { get; set; }
        public string IdToken { get; set; }
        public string RefreshToken { get; set; }
        public int ExpiresIn { get; set; }
    }
}
