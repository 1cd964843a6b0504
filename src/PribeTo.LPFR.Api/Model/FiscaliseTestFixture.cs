using System.Runtime.Serialization;
using PribeTo.LPFR.FiscalDomain.Invoice;

namespace PribeTo.LPFR.Api.Model
{
    /// <summary>
    /// This class has only one purpose and that is to be able to test fiscalisation scenarios without accessing the smart card reader and
    /// tax authority test or production environments.
    /// </summary>
    [DataContract]
    public sealed class FiscaliseTestFixture
    {
        /// <summary>
        /// The arrays are kept as passed, not copied, so later changes by the caller show in the
        /// fixture. No argument is checked for null.
        /// </summary>
        public FiscaliseTestFixture(
            InvoiceRequestDto invoiceRequestDto,
            InvoiceResponse response,
            TaxCoreStatus status,
            byte[] signedInvoiceCommandResult,
            byte[] verificationUrlData,
            byte[] payload)
        {
            InvoiceResponse = response;
            InvoiceRequestDto = invoiceRequestDto;
            Status = status;
            SignedInvoiceCommandResult = signedInvoiceCommandResult;
            VerificationUrlData = verificationUrlData;
            Payload = payload;
        }

        /// <summary>
        /// Under DataContract only members marked DataMember are serialized, so a new property
        /// without it is left out of saved fixtures.
        /// </summary>
        [DataMember]
        public InvoiceRequestDto InvoiceRequestDto { get; set; }

        [DataMember]
        public InvoiceResponse InvoiceResponse { get; set; }

        [DataMember]
        public TaxCoreStatus Status { get; set; }

        [DataMember]
        public byte[] SignedInvoiceCommandResult { get; set; }

        [DataMember]
        public byte[] VerificationUrlData { get; set; }

        [DataMember]
        public byte[] Payload { get; set; }
    }
}
