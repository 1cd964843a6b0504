/*
 * Immutable pairing of a token string with its expiry time, both fixed at construction.
 */
using System;

namespace PribeTo.LPFR.FiscalDomain.Audit
{
    public class AuthToken
    {
        public AuthToken(string token, DateTime expireAt)
        {
            Token = token;
            ExpireAt = expireAt;
        }
        
        public string Token { get; }
        public DateTime ExpireAt { get; }
    }
}
