/*
 * Certificate fields read from the card. AgentStatusController maps them onto the agent status and
 * prefixes UniqueIdentifier with the Mrc setting to form the serial number.
 */
using System;

namespace PribeTo.SmartCardReader.Models
{
    public sealed class CertDetailsModel
    {
        public string UniqueIdentifier { get; set; }
        public string CommonName { get; set; }
        public string Subject { get; set; }
        public string Organization { get; set; }
        public string OrganizationUnit { get; set; }
        public string StreetAddress { get; set; }
        public string State { get; set; }
        public string Tin { get; set; }
        public string ApiUrl { get; set; }
        public DateTime ExpiryDate { get; set; }
    }
}
