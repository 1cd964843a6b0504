/*
 * Status snapshot of the fiscal device: pin and audit flags, its clock, last invoice number,
 * version and identity strings, supported lists, and both the current and all known tax rate sets.
 */
using System;
using System.Collections.Generic;


namespace PribeTo.LPFR.FiscalDomain.Invoice
{
    public class TaxCoreStatus
    {
        public bool isPinRequired { get; set; }
        public bool auditRequired { get; set; }
        /// <summary>
        /// A DateTime here, unlike the string sdcDateTime in Result.
        /// </summary>
        public DateTime sdcDateTime { get; set; }
        public string lastInvoiceNumber { get; set; }
        public string protocolVersion { get; set; }
        public string secureElementVersion { get; set; }
        public string hardwareVersion { get; set; }
        public string softwareVersion { get; set; }
        public string deviceSerialNumber { get; set; }
        public string make { get; set; }
        public string model { get; set; }
        public List<string> mssc { get; set; }
        public List<string> gsc { get; set; }
        public List<string> supportedLanguages { get; set; }
        public string uid { get; set; }
        public string taxCoreApi { get; set; }
        /// <summary>
        /// A separate object from allTaxRates; nothing in this class keeps the two in step.
        /// </summary>
        public TaxRates currentTaxRates { get; set; }
        public List<TaxRates> allTaxRates { get; set; }
    }
}
