/*
 * A command exchanged as JSON, carrying a type, a string payload and a uid.
 */
using System;
using Newtonsoft.Json;


namespace PribeTo.LPFR.FiscalDomain.Audit
{
    public class Command
    {
        [JsonProperty("type")]
        public CommandsType Type { get; set; }
        [JsonProperty("payload")]
        public string Payload { get; set; }
        [JsonProperty("uid")]
        public string UID { get; set; }
        [JsonProperty("commandId")]
        public Guid CommandId { get; set; } = Guid.NewGuid();
    }
}
