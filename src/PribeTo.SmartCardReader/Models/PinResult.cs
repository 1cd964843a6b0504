/*
 * Carries whether the card accepted a PIN sent for verification.
 */
namespace PribeTo.SmartCardReader.Models
{
    public sealed class PinResult
    {
        public bool SePinSuccess { get; set; }
    }
}
