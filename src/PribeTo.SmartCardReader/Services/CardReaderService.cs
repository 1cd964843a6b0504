/*
 * Turns the Secure Element operations the fiscal code needs into APDU exchanges through
 * IApduCommandService and shapes the answers. Reads of the certificate, TaxCore's public key, the
 * amount status, the version and the audit request go through Read, which throws on any refusal.
 * PIN verification, signing, ending an audit and forwarded commands report a refusal by false or
 * null instead. SignInvoice sends a PIN verification right before each signing command, so the
 * card always receives the two in that order.
 */
using System;
using System.Collections.Generic;
using System.Formats.Asn1;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using PribeTo.LPFR.FiscalDomain.Audit;
using PribeTo.SmartCardReader.Interfaces;
using PribeTo.SmartCardReader.Models;

namespace PribeTo.SmartCardReader.Services
{
    public sealed class CardReaderService : ICardReaderService
    {
        private readonly IApduCommandService _apdu;

        public CardReaderService(IApduCommandService apdu)
        {
            _apdu = apdu ?? throw new ArgumentNullException(nameof(apdu));
        }

        public CertDetailsModel GetCertDetails()
        {
            // Read throws on a refusal, so no certificate is parsed from an error answer. The
            // certificate is disposed on return, after its fields have been copied out.
            using var certificate = X509CertificateLoader.LoadCertificate(Read(SmartCardInstructions.ExportCertificate));
            // Maps each subject attribute OID to its value. Where an OID occurs in several RDNs
            // the first one wins, and grouping avoids the duplicate-key exception ToDictionary
            // would otherwise throw.
            var subject = certificate.SubjectName.EnumerateRelativeDistinguishedNames()
                .GroupBy(x => x.GetSingleElementType().Value)
                .ToDictionary(x => x.Key, x => x.First().GetSingleElementValue());
            // An attribute missing from the subject gives null rather than an exception.
            string Field(string oid) => subject.TryGetValue(oid, out var value) ? value : null;


            return new CertDetailsModel
            {
                CommonName = Field("2.5.4.3"),
                UniqueIdentifier = Field("2.5.4.5"),
                Organization = Field("2.5.4.10"),
                OrganizationUnit = Field("2.5.4.11"),
                StreetAddress = Field("2.5.4.9"),
                State = Field("2.5.4.8"),
                Tin = Field("2.5.4.97"),
                Subject = certificate.Subject,
                ApiUrl = ApiUrl(certificate),
                ExpiryDate = certificate.NotAfter
            };
        }

        // TaxCore's API address: the URI among the certificate's subject alternative names
        private static string ApiUrl(X509Certificate2 certificate)
        {
            // Without a subject alternative name extension there is no address, and null is
            // returned.
            var san = certificate.Extensions.OfType<X509SubjectAlternativeNameExtension>().FirstOrDefault();
            if (san == null)
                return null;
            // The extension value is a DER SEQUENCE of GeneralName choices, and ReadSequence steps
            // inside it.
            var names = new AsnReader(san.RawData, AsnEncodingRules.DER).ReadSequence();
            // In GeneralName, context-specific tag 6 is uniformResourceIdentifier, an IA5String
            // under an implicit tag.
            var uri = new Asn1Tag(TagClass.ContextSpecific, 6);
            while (names.HasData)
            {
                if (names.PeekTag().HasSameClassAndValue(uri))
                    return names.ReadCharacterString(UniversalTagNumber.IA5String, uri);
                // Other name kinds, such as DNS names or e-mail addresses, are skipped whole so
                // the loop reaches the next entry. The first URI found is the one returned.
                names.ReadEncodedValue();
            }
            return null;
        }

        public PinResult VerifyPin(string pin)
        {
            // A null PIN is sent as no data, which Build turns into an APDU without Lc.
            var response = _apdu.Send(SmartCardInstructions.VerifyPin, Encoding.ASCII.GetBytes(pin ?? string.Empty));
            return new PinResult { SePinSuccess = response.Success };
        }

        public byte[] SignInvoice(byte[] payload, short pin)
        {
            // The short becomes at least four digits with leading zeros, so 42 is sent as "0042"
            // and -5 as "-0005".
            if (!VerifyPin(pin.ToString("D4", CultureInfo.InvariantCulture)).SePinSuccess)
                return null;

            var response = _apdu.Send(SmartCardInstructions.SignInvoice, payload);
            // On success this is the card's answer without its status word. A refused PIN and a
            // refused signature both give null.
            return response.Success ? response.Data : null;
        }

        public byte[] GetAmountStatus()
        {
            return Read(SmartCardInstructions.AmountStatus);
        }

        public byte[] StartAudit()
        {
            return Read(SmartCardInstructions.StartAudit);
        }

        public bool EndAudit(byte[] arp, out int statusWord)
        {
            // The audit request payload goes back to the card as data. The status word is passed
            // out so the caller can see why the card refused.
            var response = _apdu.Send(SmartCardInstructions.EndAudit, arp);
            statusWord = response.StatusWord;
            return response.Success;
        }

        public byte[] ExportPublicKey()
        {
            return Read(SmartCardInstructions.ExportTaxCorePublicKey);
        }

        public string GetSeVersionInfo()
        {
            // Decoded as ASCII, so any byte above 0x7F becomes '?'.
            return Encoding.ASCII.GetString(Read(SmartCardInstructions.GetSeVersion));
        }

        public List<CommandsStatusResult> ProcessingCommand(List<Command> commands)
        {
            // Commands are sent one at a time in list order as ToList enumerates. Each result is
            // stamped with local time just before its command reaches Process.
            return commands.Select(command => new CommandsStatusResult
            {
                CommandId = command.CommandId,
                DateAndTime = DateTime.Now,
                Success = Process(command)
            }).ToList();
        }

        private bool Process(Command command)
        {
            switch (command.Type)
            {
                case CommandsType.ForwardSecureElementDirective:
                    return Forward(SmartCardInstructions.ForwardSecureElementDirective, command.Payload);
                case CommandsType.ForwardProofOfAudit:
                    return Forward(SmartCardInstructions.ForwardProofOfAudit, command.Payload);
                // Any other command type is reported as succeeded without a card exchange.
                default:
                    return true;
            }
        }

        private bool Forward(byte instruction, string payload)
        {
            try
            {
                // A null payload becomes empty, so an APDU without data is sent. Only malformed
                // base64 is turned into false; errors from Send, such as a missing reader, still
                // reach ProcessingCommand's caller and stop the batch.
                return _apdu.Send(instruction, Convert.FromBase64String(payload ?? string.Empty)).Success;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        private byte[] Read(byte instruction)
        {
            var response = _apdu.Send(instruction);
            if (!response.Success)
                throw new InvalidOperationException($"Smart card refused instruction {instruction:X2}: status {response.StatusWord:X4}.");
            return response.Data;
        }
    }
}
