/*
 * Typed audit reply: the status plus any commands sent with it.
 */
using System.Collections.Generic;

namespace PribeTo.LPFR.FiscalDomain.Audit
{
    public class AuditResponseModel
    {
        public AuditDataStatus AuditDataStatus { get; set; }
        public List<Command> Commands { get; set; }
    }
}
