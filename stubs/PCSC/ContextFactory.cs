// Stand-in for the pcsc-sharp members that PribeTo.SmartCardReader calls (pcsc-sharp is not served here).
// Its one reader holds the simulated TaxCore Secure Element of SecureElement.cs.
using System;

namespace PCSC
{
    public enum SCardScope { System }

    public enum SCardShareMode { Shared }

    public enum SCardProtocol { Any }

    public interface IContextFactory
    {
        ISCardContext Establish(SCardScope scope);
    }

    public interface ISCardContext : IDisposable
    {
        string[] GetReaders();
        ICardReader ConnectReader(string readerName, SCardShareMode mode, SCardProtocol preferredProtocol);
    }

    public interface ICardReader : IDisposable
    {
        /// <summary>Sends a command APDU; the card's answer (data and status word) goes into the receive buffer.</summary>
        /// <returns>How many bytes were received.</returns>
        int Transmit(byte[] sendBuffer, byte[] receiveBuffer);
    }

    public sealed class ContextFactory : IContextFactory
    {
        public ISCardContext Establish(SCardScope scope)
        {
            return new Context();
        }

        private sealed class Context : ISCardContext
        {
            public string[] GetReaders()
            {
                return new[] { SecureElement.ReaderName };
            }

            public ICardReader ConnectReader(string readerName, SCardShareMode mode, SCardProtocol preferredProtocol)
            {
                if (readerName != SecureElement.ReaderName)
                    throw new InvalidOperationException("Unknown reader " + readerName);
                return new Reader(SecureElement.Inserted());
            }

            public void Dispose()
            {
            }
        }

        private sealed class Reader : ICardReader
        {
            private readonly SecureElement _card;

            public Reader(SecureElement card)
            {
                _card = card;
            }

            public int Transmit(byte[] sendBuffer, byte[] receiveBuffer)
            {
                var answer = _card.Process(sendBuffer);
                answer.CopyTo(receiveBuffer, 0);
                return answer.Length;
            }

            public void Dispose()
            {
            }
        }
    }
}
