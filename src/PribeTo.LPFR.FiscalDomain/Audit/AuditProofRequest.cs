/*
 * Holds an audit request payload with unsigned Sum and Limit values.
 */
namespace PribeTo.LPFR.FiscalDomain.Audit
{
    public class AuditProofRequest
    {
        public string AuditRequestPayload { get; set; }
        public ulong Sum { get; set; }
        public ulong Limit { get; set; }
    }
}
