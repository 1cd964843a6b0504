/*
 * Fiscal smart card operations: certificate details, PIN check, invoice signing, amount status,
 * audit start and end, key export, version info, and commands.
 */
using System.Collections.Generic;
using PribeTo.LPFR.FiscalDomain.Audit;
using PribeTo.SmartCardReader.Models;

namespace PribeTo.SmartCardReader.Interfaces
{
    public interface ICardReaderService
    {
        CertDetailsModel GetCertDetails();
        PinResult VerifyPin(string pin);
        /// <summary>
        /// The returned bytes are what InvoiceCounters splits apart.
        /// </summary>
        byte[] SignInvoice(byte[] payload, short pin);
        byte[] GetAmountStatus();
        byte[] StartAudit();
        bool EndAudit(byte[] arp, out int statusWord);
        byte[] ExportPublicKey();
        string GetSeVersionInfo();
        List<CommandsStatusResult> ProcessingCommand(List<Command> commands);
    }
}
