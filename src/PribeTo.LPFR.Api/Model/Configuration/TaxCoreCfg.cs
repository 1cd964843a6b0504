/*
 * Plain settings object describing the tax environment: organization name and address, server time
 * zone, NTP server, logo, supported languages and a nested Endpoints group of service addresses.
 */
using System.Collections.Generic;

namespace PribeTo.LPFR.Api.Model.Configuration
{
    public sealed class TaxCoreCfg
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
}
