namespace Fennonia.TELREVAN.ApiClient
{
    using Fennonia.TELREVAN.Agent;

    /// <summary>Podešavanja za klijent</summary>
    public sealed class ApiClientSettings
    {
        /// <summary>Naziv API metoda</summary>
        public const string InvoicesTaxCoreApiMethod = "Invoices";

        /// <summary>Naziv API metoda</summary>
        public const string StatusTaxCoreApiMethod = "GetStatus";

        /// <summary>Naziv API metoda</summary>
        public const string AgentStatusApiMethod = "AgentStatus";

        /// <summary>Naziv API metoda</summary>
        public const string EnvParamsApiMethod = "GetEnvParameters";

        /// <summary>VratiDetaljeSertifikataApiMethod</summary>
        public const string VratiDetaljeSertifikataApiMethod = "VratiDetaljeSertifikata";
        /// <summary>ResetSmartCard</summary>
        public const string ResetSmartCard = "ResetSmartCard";
        /// <summary>VerifyPINApiMethod</summary>
        public const string VerifyPINApiMethod = "pin";
        /// <summary>SetujModLPFRApiMethod</summary>
        public const string SetujModLPFRApiMethod = "SetujModLPFR";
        /// <summary>StatusApiApiMethod</summary>
        public const string StatusApiApiMethod = "Status";
        /// <summary>Attention</summary>
        public const string Attention = "Attention";
        /// <summary>InitSdc</summary>
        public const string InitSdc = "InitializeSdc";
    }
}
