/*
 * Pairs an audit status code with a text description of it.
 */
namespace PribeTo.LPFR.FiscalDomain.Audit
{
    public class AuditDataStatusErrorCode
    {
        public AuditDataStatus AuditDataStatus { get; set; }

        public string Description { get; set; }
    }
}
