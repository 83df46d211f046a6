// Stand-in for the AWS SDK's Amazon Cognito Identity Provider (AWSSDK.CognitoIdentityProvider): a user attribute.
namespace Amazon.CognitoIdentityProvider.Model
{
    public class AttributeType
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
