// Stand-in for the AWS SDK's Amazon Cognito Identity Provider (AWSSDK.CognitoIdentityProvider): a user's attributes.
using System.Collections.Generic;

namespace Amazon.CognitoIdentityProvider.Model
{
    public class GetUserResponse
    {
        public string Username { get; set; }
        public List<AttributeType> UserAttributes { get; set; } = new List<AttributeType>();
    }
}
