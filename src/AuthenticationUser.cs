/*
 * Holds a user id, read from and written to the userId key by Newtonsoft.Json.
 */
using Newtonsoft.Json;

namespace MapMyTime.Classes
{
    public class AuthenticationUser
    {
        [JsonProperty("userId")]
        public string? UserId { get; set; }
    }
}
