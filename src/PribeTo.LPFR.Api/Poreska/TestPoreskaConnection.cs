/*
 * Memberless implementation of IPoreskaConnection, for wherever a connection is required.
 */
using PribeTo.LPFR.Api.Contracts;

namespace PribeTo.LPFR.Api.Poreska
{
    public sealed class TestPoreskaConnection : IPoreskaConnection
    {
    }
}
