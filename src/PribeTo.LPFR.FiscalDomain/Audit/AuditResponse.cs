/*
 * JSON reply to an audit submission, with Map turning it into an AuditResponseModel.
 */
using System.Collections.Generic;
using Newtonsoft.Json;


namespace PribeTo.LPFR.FiscalDomain.Audit
{
    public class AuditResponse
    {
        [JsonProperty("status")]
        public int Status { get; set; }
        [JsonProperty("commands")]
        public List<Command> Commands { get; set; }
        
        public AuditResponseModel Map()
        {
            // An enum cast does not check its value, so a status with no matching member still
            // maps, as an undefined AuditDataStatus; the Commands list is shared, not copied.
            return new AuditResponseModel() { AuditDataStatus = (AuditDataStatus) Status, Commands = Commands};
        }
    }
}
