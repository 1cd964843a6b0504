/*
 * Groups the configured service addresses, one string property per endpoint, nested inside
 * TaxCoreCfg.
 */
namespace PribeTo.LPFR.Api.Model.Configuration
{
    public sealed class Endpoints
    {
        public string TaxpayerAdminPortal { get; set; }
        public string TaxCoreApi { get; set; }
        public string Vsdc { get; set; }
        public string Root { get; set; }
    }
}
