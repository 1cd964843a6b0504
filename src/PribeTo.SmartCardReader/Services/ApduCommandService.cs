/*
 * Sends one command APDU per call to the first PC/SC reader and splits the card's answer into data
 * and status word. Send builds the bytes with Build, then opens a new context and a shared
 * connection for that call alone. Both are disposed before Send returns, so nothing stays
 * connected between commands and each call pays for a fresh connection.
 */
using System;
using System.Linq;
using PCSC;
using PribeTo.SmartCardReader.Interfaces;
using PribeTo.SmartCardReader.Models;

namespace PribeTo.SmartCardReader.Services
{
    public sealed class ApduCommandService : IApduCommandService
    {
        /// <summary>
        /// Room for the largest extended-length answer (65536 data bytes) plus the two status word
        /// bytes.
        /// </summary>
        private const int MaxResponseLength = 65536 + 2;
        private readonly IContextFactory _contextFactory;

        public ApduCommandService(IContextFactory contextFactory)
        {
            _contextFactory = contextFactory ?? throw new ArgumentNullException(nameof(contextFactory));
        }

        public ApduResponse Send(byte instruction, byte[] data = null)
        {
            var apdu = Build(instruction, data);
            using (var context = _contextFactory.Establish(SCardScope.System))
            {
                // With no reader listed, this fails before any connection is attempted.
                var readerName = context.GetReaders().FirstOrDefault()
                                 ?? throw new InvalidOperationException("No smart card reader found.");
                using (var reader = context.ConnectReader(readerName, SCardShareMode.Shared, SCardProtocol.Any))
                {
                    var buffer = new byte[MaxResponseLength];
                    var received = reader.Transmit(apdu, buffer);
                    // Every answer ends in SW1 SW2, so an answer shorter than two bytes cannot be
                    // split.
                    if (received < 2)
                        throw new InvalidOperationException("Smart card answered without a status word.");

                    // For received = 5 and bytes 01 02 03 90 00, Data is 01 02 03 and StatusWord
                    // is 0x9000.
                    return new ApduResponse
                    {
                        Data = buffer.Take(received - 2).ToArray(),
                        StatusWord = (buffer[received - 2] << 8) | buffer[received - 1]
                    };
                }
            }
        }

        // CLA INS P1 P2, then the extended Lc and the data where there are data, then the extended Le (any length).
        private static byte[] Build(byte instruction, byte[] data)
        {
            var header = new byte[] { SmartCardInstructions.Cla, instruction, 0x00, 0x00 };
            // Extended Lc is three bytes: a zero, then the length's high and low bytes. For 300
            // data bytes that gives 00 01 2C before the data.
            var lc = data == null || data.Length == 0
                ? Array.Empty<byte>()
                : new byte[] { 0x00, (byte)(data.Length >> 8), (byte)data.Length }.Concat(data).ToArray();
            // Le 00 00 asks for any length. Without Lc, the extended form needs its own leading
            // zero, hence three bytes.
            var le = lc.Length == 0 ? new byte[] { 0x00, 0x00, 0x00 } : new byte[] { 0x00, 0x00 };
            return header.Concat(lc).Concat(le).ToArray();
        }
    }
}
