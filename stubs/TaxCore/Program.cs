// Stand-in for the tax authority's TaxCore.API and V-SDC: serves them on http://127.0.0.1:<port>/ (5100 unless given).
using System;
using System.Threading;

namespace TaxCore.StandIn
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 5100;
            using (new TaxCoreServer($"http://127.0.0.1:{port}/", TimeSpan.FromHours(1)))
            {
                Console.WriteLine($"TaxCore stand-in listening on http://127.0.0.1:{port}/ (Ctrl+C to stop)");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
