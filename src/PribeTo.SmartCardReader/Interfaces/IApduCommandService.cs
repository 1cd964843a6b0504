/*
 * Sends one instruction, with optional data, and returns the card's reply.
 */
using PribeTo.SmartCardReader.Models;

namespace PribeTo.SmartCardReader.Interfaces
{
    public interface IApduCommandService
    {
        ApduResponse Send(byte instruction, byte[] data = null);
    }
}
