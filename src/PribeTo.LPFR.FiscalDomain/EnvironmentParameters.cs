/*
 * Groups environment settings as plain mutable properties, with the service addresses held in a
 * separate Endpoints object by reference. Nothing here validates or fills values, so Endpoints and
 * SupportedLanguages stay null until assigned.
 */
using System.Collections.Generic;

namespace PribeTo.LPFR.FiscalDomain
{
    public class EnvironmentParameters
    {
        public string OrganizationName { get; set; }

        public string ServerTimeZone { get; set; }

        public string Street { get; set; }

        public string City { get; set; }

        public string Country { get; set; }

        public Endpoints Endpoints { get; set; }

        public string EnvironmentName { get; set; }

        public string Logo { get; set; }

        public string NtpServer { get; set; }

        public List<string> SupportedLanguages { get; set; }
    }

    public sealed class Endpoints
    {
        public string TaxpayerAdminPortal { get; set; }
        public string TaxCoreApi { get; set; }
        public string Vsdc { get; set; }
        public string Root { get; set; }
    }
}
