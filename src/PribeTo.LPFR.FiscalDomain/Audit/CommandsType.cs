/*
 * Command kinds by explicit number; 3 and 6 have no member, so those values stay undefined.
 */
namespace PribeTo.LPFR.FiscalDomain.Audit
{
    public enum CommandsType
    {
        SetTaxRates = 0,
        SetTimeServerUrl = 1,
        SetVerificationUrl = 2,
        TaxCorePublicKey = 4,
        ForwardProofOfAudit = 5,
        SetTaxCoreConfiguration = 7,
        ForwardSecureElementDirective = 8
    }
}
