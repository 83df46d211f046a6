using System;

namespace GarmeDor.models
{
    /// <summary>
    /// A sign-in request of the studio: created pending, then filled with the user's tokens once the user signs in on the web.
    /// </summary>
    public class RmpRequestTokenInfo
    {
        public string request_id;
        public string client_id;
        public string access_token;
        public string refresh_token;
        public string id_token;
        public string username;
        public string email;
        public string given_name;
        public string family_name;
        public DateTime? created_at;
        public DateTime? last_modified;
    }
}
