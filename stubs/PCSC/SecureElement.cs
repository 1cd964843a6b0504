// Stand-in for the device: a simulated TaxCore Secure Element on the stand-in reader's card.
// It holds its own RSA key and X.509 certificate (keys/card.*) and TaxCore's public key (keys/taxcore.crt),
// checks the PIN (1234; locked after 5 wrong tries), signs invoices only after the PIN, keeps the counters,
// the sum of signed amounts against its limit and the open audit, and keeps its state in SecureElement.json
// beside the program (or the file that SECURE_ELEMENT_STATE names) across restarts.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Newtonsoft.Json;

namespace PCSC
{
    internal sealed class SecureElement
    {
        public const string ReaderName = "TaxCore Secure Element stand-in reader 0";
        private const string Pin = "1234";
        private const int PinTries = 5;
        private const int Ok = 0x9000, SecurityNotSatisfied = 0x6982, PinBlocked = 0x6983, WrongData = 0x6A80,
            LimitReached = 0x6A84, UnknownInstruction = 0x6D00, UnknownClass = 0x6E00;

        private static readonly Dictionary<string, SecureElement> Cards = new Dictionary<string, SecureElement>();

        private readonly string _statePath;
        private readonly State _state;
        private readonly X509Certificate2 _certificate;
        private readonly RSA _taxCoreKey;
        private bool _pinVerified;

        private sealed class State
        {
            public int PinTriesLeft { get; set; } = PinTries;
            public int TotalCounter { get; set; }
            public Dictionary<string, int> TypeCounters { get; set; } = new Dictionary<string, int>();
            public ulong Sum { get; set; }
            public ulong Limit { get; set; } = 10_000_000UL * 10000;
            public string AuditRequestPayload { get; set; }
        }

        private SecureElement(string statePath)
        {
            _statePath = statePath;
            _state = File.Exists(statePath) ? JsonConvert.DeserializeObject<State>(File.ReadAllText(statePath)) : new State();
            var keys = Path.Combine(AppContext.BaseDirectory, "keys");
            // In this stub the card's certificate and private key come from PEM files beside the
            // program, whereas a real smart card keeps its private key on the card itself.
            _certificate = X509Certificate2.CreateFromPemFile(Path.Combine(keys, "card.crt"), Path.Combine(keys, "card.key"));
            _taxCoreKey = X509CertificateLoader.LoadCertificateFromFile(Path.Combine(keys, "taxcore.crt")).GetRSAPublicKey();

            // As Windows does for an inserted smart card: its certificate, with the key, in the user's store.
            using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                if (store.Certificates.Find(X509FindType.FindByThumbprint, _certificate.Thumbprint, false).Count == 0)
                    store.Add(_certificate);
            }
        }

        public static SecureElement Inserted()
        {
            var statePath = Environment.GetEnvironmentVariable("SECURE_ELEMENT_STATE")
                            ?? Path.Combine(AppContext.BaseDirectory, "SecureElement.json");
            lock (Cards)
            {
                if (!Cards.TryGetValue(statePath, out var card))
                    Cards[statePath] = card = new SecureElement(statePath);
                return card;
            }
        }

        /// <summary>Answers a command APDU (CLA INS P1 P2, extended Lc and data where there are data, Le) with data and status word.</summary>
        public byte[] Process(byte[] apdu)
        {
            lock (this)
            {
                if (apdu.Length < 4 || apdu[0] != 0x88)
                    return Answer(UnknownClass);
                var data = apdu.Length > 7 ? apdu.Skip(7).Take((apdu[5] << 8) | apdu[6]).ToArray() : new byte[0];
                switch (apdu[1])
                {
                    case 0x04: return Answer(Ok, _certificate.RawData);
                    case 0x07:
                        var key = _taxCoreKey.ExportParameters(false);
                        return Answer(Ok, key.Modulus.Concat(key.Exponent).ToArray());
                    // A fixed text stands in for the version, where a real Secure Element reports
                    // its own applet version.
                    case 0x09: return Answer(Ok, Encoding.ASCII.GetBytes("SE stand-in 1.0.0"));
                    case 0x13: return Sign(data);
                    case 0x14: return Answer(Ok, Amount(_state.Sum).Concat(Amount(_state.Limit)).ToArray());
                    case 0x20: return VerifyPin(data);
                    case 0x21: return StartAudit();
                    case 0x22: return EndAudit(data);
                    case 0x30:
                    case 0x31: return Answer(SignedByTaxCore(data) ? Ok : WrongData);
                    default: return Answer(UnknownInstruction);
                }
            }
        }

        private byte[] VerifyPin(byte[] pin)
        {
            if (_state.PinTriesLeft == 0)
                return Answer(PinBlocked);
            _pinVerified = Encoding.ASCII.GetString(pin) == Pin;
            _state.PinTriesLeft = _pinVerified ? PinTries : _state.PinTriesLeft - 1;
            Save();
            return Answer(_pinVerified ? Ok : _state.PinTriesLeft == 0 ? PinBlocked : 0x63C0 | _state.PinTriesLeft);
        }

        // payload: date 8, TIN 20, buyer 20, invoice type 1, transaction type 1, amount 7, tax categories
        private byte[] Sign(byte[] payload)
        {
            if (!_pinVerified || _state.PinTriesLeft == 0)
                return Answer(SecurityNotSatisfied);
            if (payload.Length < 58)
                return Answer(WrongData);
            var amount = FromAmount(payload.Skip(50).Take(7).ToArray());
            if (_state.Sum + amount > _state.Limit)
                return Answer(LimitReached);

            var type = $"{payload[48]}-{payload[49]}";
            _state.TypeCounters[type] = _state.TypeCounters.TryGetValue(type, out var count) ? count + 1 : 1;
            _state.TotalCounter++;
            _state.Sum += amount;
            Save();

            var counters = BigEndian(_state.TypeCounters[type]).Concat(BigEndian(_state.TotalCounter)).ToArray();
            var internalData = _taxCoreKey.Encrypt(counters.Concat(Amount(_state.Sum)).ToArray(), RSAEncryptionPadding.Pkcs1);
            var signed = payload.Take(57).Concat(counters).Concat(internalData).ToArray();
            using (var key = _certificate.GetRSAPrivateKey())
            {
                var signature = key.SignData(signed, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                return Answer(Ok, signed.Concat(signature).ToArray());
            }
        }

        private byte[] StartAudit()
        {
            var uid = _certificate.SubjectName.EnumerateRelativeDistinguishedNames()
                .First(x => x.GetSingleElementType().Value == "2.5.4.5").GetSingleElementValue();
            var request = Encoding.ASCII.GetBytes(uid).Concat(Amount(_state.Sum)).Concat(Amount(_state.Limit))
                .Concat(BigEndian(_state.TotalCounter)).Concat(BitConverter.GetBytes(DateTime.UtcNow.Ticks)).ToArray();
            var arp = _taxCoreKey.Encrypt(request, RSAEncryptionPadding.Pkcs1);
            _state.AuditRequestPayload = Convert.ToBase64String(arp);
            Save();
            return Answer(Ok, arp);
        }

        private byte[] EndAudit(byte[] arp)
        {
            if (_state.AuditRequestPayload == null || _state.AuditRequestPayload != Convert.ToBase64String(arp))
                return Answer(WrongData);
            _state.Sum = 0;
            _state.AuditRequestPayload = null;
            Save();
            return Answer(Ok);
        }

        // directives and proofs of audit: the message, then TaxCore's signature over it (256 bytes)
        private bool SignedByTaxCore(byte[] data)
        {
            return data.Length > 256 && _taxCoreKey.VerifyData(data.Take(data.Length - 256).ToArray(),
                data.Skip(data.Length - 256).ToArray(), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        }

        private void Save()
        {
            File.WriteAllText(_statePath, JsonConvert.SerializeObject(_state));
        }

        private static byte[] Answer(int statusWord, byte[] data = null)
        {
            return (data ?? new byte[0]).Concat(new[] { (byte)(statusWord >> 8), (byte)statusWord }).ToArray();
        }

        private static byte[] BigEndian(int value)
        {
            var bytes = new byte[4];
            BinaryPrimitives.WriteInt32BigEndian(bytes, value);
            return bytes;
        }

        private static byte[] Amount(ulong value)
        {
            var bytes = new byte[8];
            BinaryPrimitives.WriteUInt64BigEndian(bytes, value);
            return bytes.Skip(1).ToArray();
        }

        private static ulong FromAmount(byte[] sevenBytes)
        {
            return BinaryPrimitives.ReadUInt64BigEndian(new byte[1].Concat(sevenBytes).ToArray());
        }
    }
}
