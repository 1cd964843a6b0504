/*
 * Relative API paths for audit, proof, command, token, encryption certificate, status,
 * configuration and tax-rate calls.
 */
namespace PribeTo.LPFR.FiscalDomain.Audit
{
    public static class EndpointUrls
    {
        /// <summary>
        /// Same string as GetPendingCommands; the two are separate constants, so changing one
        /// leaves the other as it is.
        /// </summary>
        public const string NotifyCommandProcessed = @"api/v3/sdc/commands";
        public const string GetPendingCommands = @"api/v3/sdc/commands";
        public const string ProofOfAudit = @"api/v3/sdc/audit-proof";
        public const string SubmitPackage = @"api/v3/sdc/audit";
        public const string EncryptionCertificate = @"api/v3/encryption-certificate";
        /// <summary>
        /// Only this constant starts with a slash and only this one is a plain string, so code
        /// joining it to a base address sees a leading separator the others lack.
        /// </summary>
        public const string Token = "/api/v3/sdc/token";
        public const string Status = @"api/v3/Status";
        public const string Configuration = "api/v3/configuration";
        public const string TaxRates = "api/v3/tax-rates";
    }
}
