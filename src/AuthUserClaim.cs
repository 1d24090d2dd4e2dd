/*
 * Holds a claim as a type and value pair, mapped by System.Text.Json to the short keys typ and
 * val.
 */
using System; 
using System.Text.Json.Serialization;

namespace MapMyTime.Classes
{
    public class AuthUserClaim
    {
        [JsonPropertyName("typ")]
        public string? Type { get; set; }
        [JsonPropertyName("val")]
        public string? Value { get; set; }
    }
}
