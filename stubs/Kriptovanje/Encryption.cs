// Stand-in for the licence decryption library Kriptovanje, which is not served here.
// It decrypts nothing: every licence is refused, so the Agent's licence check stays in force.
using System;

namespace Kriptovanje.Crypt
{
    public static class Encryption
    {
        public static string Decrypt(string encryptedText)
        {
            throw new NotSupportedException("Licence decryption is not available: the Kriptovanje stand-in refuses every licence.");
        }
    }
}
