/*
 * Holds the CreateRequestToken result: the sign-in request just created.
 */
namespace GarmeDor.models.responses
{
    public class CreateRequestTokenResponse
    {
        public RmpRequestTokenInfo CreateRequestToken { get; set; }
    }
}
