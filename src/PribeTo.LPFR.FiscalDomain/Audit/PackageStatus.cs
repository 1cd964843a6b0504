/*
 * Lifecycle states of a stored audit package, numbered implicitly from zero.
 */
namespace PribeTo.LPFR.FiscalDomain.Audit
{
    public enum PackageStatus
    {
        Created,
        Sent,
        Error,
        Approved,
        Sending,
        ManuallyDeleted
    }
}
