/*
 * Reports whether the command with a given CommandId succeeded and at what time, under camelCase
 * JSON names.
 */
using System;
using Newtonsoft.Json;


namespace PribeTo.LPFR.FiscalDomain.Audit
{
    public class CommandsStatusResult
    {
        [JsonProperty("dateAndTime")]
        public DateTime DateAndTime { get; set; }
        [JsonProperty("commandId")]
        public Guid CommandId { get; set; }
        [JsonProperty("success")]
        public bool Success { get; set; }
    }
}
