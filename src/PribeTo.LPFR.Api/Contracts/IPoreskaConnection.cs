namespace PribeTo.LPFR.Api.Contracts
{
    /// <summary>The connection to the tax authority that the validators are given; nothing calls a member of it.</summary>
    public interface IPoreskaConnection
    {
    }
}
