/*
 * JSON body of three strings, serialized by Newtonsoft under the names key, iv and payload.
 */
using Newtonsoft.Json;


namespace PribeTo.LPFR.FiscalDomain.Audit
{
    public sealed class AuditPackage
    {
        [JsonProperty("key")]
        public string Key { get; set; }
        [JsonProperty("iv")]
        public string Iv { get; set; }
        [JsonProperty("payload")]
        public string Payload { get; set; }
    }
}
