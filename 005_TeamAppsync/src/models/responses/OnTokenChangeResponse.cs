/*
 * Holds the sign-in request delivered by an OnTokenChange message.
 */
namespace GarmeDor.models.responses
{
    public class OnTokenChangeResponse
    {
        public RmpRequestTokenInfo OnTokenChange { get; set; }
    }
}
