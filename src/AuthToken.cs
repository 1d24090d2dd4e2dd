/*
 * Carries an authentication token and the user it belongs to for Newtonsoft.Json, which leaves
 * either member out of its output when it is null.
 */
using Newtonsoft.Json;

namespace MapMyTime.Classes
{
    public class AuthToken
    {
        [JsonProperty("authenticationToken", NullValueHandling = NullValueHandling.Ignore)]
        public string? AuthenticationToken { get; set; }
        [JsonProperty("user", NullValueHandling = NullValueHandling.Ignore)]
        public AuthenticationUser? User { get; set; }
    }

}
