/*
 * Card reply: data and status word, with Success meaning the status word equals StatusOk.
 */
namespace PribeTo.SmartCardReader.Models
{
    public sealed class ApduResponse
    {
        public byte[] Data { get; set; }
        public int StatusWord { get; set; }
        public bool Success => StatusWord == SmartCardInstructions.StatusOk;
    }
}
