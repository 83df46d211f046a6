// Stand-in for the AWS SDK's Amazon Cognito Identity Provider (AWSSDK.CognitoIdentityProvider): the "user not found" error.
using System;

namespace Amazon.CognitoIdentityProvider.Model
{
    /// <summary>
    /// Derives from Exception directly here; in the AWS SDK it derives from
    /// AmazonCognitoIdentityProviderException.
    /// </summary>
    public class UserNotFoundException : Exception
    {
        public UserNotFoundException(string message) : base(message)
        {
        }
    }
}
