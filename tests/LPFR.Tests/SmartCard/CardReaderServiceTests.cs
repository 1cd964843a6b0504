/*
 * Exercises CardReaderService against the card reached through PC/SC: invoice signing, the
 * counters and running sum it keeps, the audit start and end exchange, certificate details and
 * command forwarding. Each test builds a new service through Card(), but the card's counters and
 * sum carry over between calls and tests. The assertions therefore compare values before and after
 * a call rather than absolute values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using PCSC;
using PribeTo.LPFR.Api.Utils;
using PribeTo.LPFR.FiscalDomain.Audit;
using PribeTo.SmartCardReader.Services;
using Xunit;

namespace PribeTo.LPFR.Tests.SmartCard
{
    public class CardReaderServiceTests
    {
        private static CardReaderService Card() => new CardReaderService(new ApduCommandService(new ContextFactory()));

        /// <summary>
        /// The first 7 bytes of the amount status hold the running sum of signed amounts.
        /// </summary>
        private static ulong Sum(CardReaderService card) => ByteUtil.From7Bytes(card.GetAmountStatus().Take(7).ToArray());

        /// <summary>
        /// Reads a 4-byte big-endian integer at the given offset. The bytes are reversed because
        /// BitConverter follows the host's byte order, which is little-endian on common platforms.
        /// </summary>
        private static int Int(byte[] answer, int at) => BitConverter.ToInt32(answer.Skip(at).Take(4).Reverse().ToArray());

        // date 8, TIN 20, buyer 20, invoice type 1, transaction type 1, amount 7 (x 10000), one tax category
        private static byte[] Payload(byte invoiceType, ulong amount)
        {
            var payload = new byte[66];
            ByteUtil.DtCounterToByteArray((ulong)DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()).CopyTo(payload, 0);
            // The nine-character TIN is written at byte 19, so it ends at byte 27, the last byte
            // of the 20-byte field that starts at byte 8.
            System.Text.Encoding.ASCII.GetBytes("100000001").CopyTo(payload, 19);
            payload[48] = invoiceType;
            // The amount fills bytes 50–56. Byte 57 is set to 1 for the one tax category, whose
            // eight bytes up to 65 stay zero.
            ByteUtil.ConvertAmountToUInt64_7_ByteBigEndianArray(amount).CopyTo(payload, 50);
            payload[57] = 1;
            return payload;
        }

        [Fact]
        public void SignInvoice_StepsTheCountersAddsTheSumAndSignsWithTheCardsKey()
        {
            var card = Card();
            var sum = Sum(card);

            var first = card.SignInvoice(Payload(0, 100), 1234);
            var copy = card.SignInvoice(Payload(2, 40), 1234);
            var second = card.SignInvoice(Payload(0, 100), 1234);

            // The answer is 577 bytes long, and its last 256 bytes are the signature over the
            // first 321.
            Assert.Equal(57 + 8 + 256 + 256, first.Length);
            Assert.Equal(Payload(0, 100).Skip(8).Take(49), first.Skip(8).Take(49));
            // Across the copy, the counter at byte 57 rose by one and the counter at byte 61 by
            // two. The copy therefore steps only the second counter.
            Assert.Equal(Int(first, 57) + 1, Int(second, 57));
            Assert.Equal(Int(first, 61) + 2, Int(second, 61));
            Assert.Equal(Int(copy, 61) + 1, Int(second, 61));
            // 100 + 40 + 100 = 240, each scaled by 10000, so copies add to the sum as well.
            Assert.Equal(sum + 240 * 10000, Sum(card));
            // A wrong PIN gives null, and the following VerifyPin shows that the card still
            // accepts the right PIN.
            Assert.Null(card.SignInvoice(Payload(0, 1), 4321));
            Assert.True(card.VerifyPin("1234").SePinSuccess);

            var certificate = Certificate(card.GetCertDetails().CommonName);
            // The signature is checked with the public key of the first certificate in the current
            // user's store whose subject matches the card's common name.
            Assert.True(certificate.GetRSAPublicKey().VerifyData(second.Take(321).ToArray(), second.Skip(321).ToArray(),
                HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
            Assert.True(certificate.HasPrivateKey);
        }

        internal static X509Certificate2 Certificate(string commonName)
        {
            using var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.OpenExistingOnly);
            return store.Certificates.Find(X509FindType.FindBySubjectName, commonName, false)[0];
        }

        [Fact]
        public void EndAuditWithTheIssuedRequest_ResetsTheSum()
        {
            var card = Card();
            Assert.NotNull(card.SignInvoice(Payload(0, 5), 1234));
            Assert.NotEqual(0UL, Sum(card));

            var arp = card.StartAudit();
            Assert.Equal(256, arp.Length);
            // A reversed ARP is refused with 0x6A80 and leaves the sum unchanged. The issued ARP
            // gets the ISO 7816 success status 0x9000 and clears the sum, and reusing it
            // afterwards is refused.
            Assert.False(card.EndAudit(arp.Reverse().ToArray(), out var refused));
            Assert.Equal(0x6A80, refused);
            Assert.NotEqual(0UL, Sum(card));

            Assert.True(card.EndAudit(arp, out var status));
            Assert.Equal(0x9000, status);
            Assert.Equal(0UL, Sum(card));
            Assert.False(card.EndAudit(arp, out _));
        }

        [Fact]
        public void GetCertDetails_ReadsTheCardsCertificate()
        {
            var details = Card().GetCertDetails();

            Assert.Equal("A1B2C3D4", details.UniqueIdentifier);
            Assert.Equal("Prodavnica 1 A1B2C3D4", details.CommonName);
            Assert.Equal("Test Firma doo", details.Organization);
            Assert.Equal("Prodavnica 1", details.OrganizationUnit);
            Assert.Equal("Bulevar 1", details.StreetAddress);
            Assert.Equal("Beograd", details.State);
            Assert.Equal("100000001", details.Tin);
            Assert.Equal("http://localhost:5100/", details.ApiUrl);
            Assert.Contains("CN=Prodavnica 1 A1B2C3D4", details.Subject);
            Assert.True(details.ExpiryDate > DateTime.Now.AddYears(10));
            Assert.Equal(256 + 3, Card().ExportPublicKey().Length);
            Assert.False(string.IsNullOrEmpty(Card().GetSeVersionInfo()));
        }

        [Fact]
        public void ProcessingCommand_ForwardsOnlyDirectivesAndProofsToTheCard()
        {
            var commands = new List<Command>
            {
                new Command { Type = CommandsType.SetTaxRates, Payload = "{}" },
                new Command { Type = CommandsType.ForwardSecureElementDirective, Payload = Convert.ToBase64String(new byte[300]) },
                new Command { Type = CommandsType.ForwardProofOfAudit, Payload = "not base64" }
            };

            var results = Card().ProcessingCommand(commands);

            // One result comes back per command, in the same order and with the same CommandId.
            Assert.Equal(commands.Select(c => c.CommandId), results.Select(r => r.CommandId));
            // Only the tax-rate command succeeds here. A directive of 300 zero bytes and a proof
            // that is not base64 both fail without throwing.
            Assert.Equal(new[] { true, false, false }, results.Select(r => r.Success));
            Assert.All(results, r => Assert.True(r.DateAndTime > DateTime.Now.AddMinutes(-1)));
        }
    }
}
