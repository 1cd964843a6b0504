/*
 * Console sample that runs each LPFR client call in turn and prints every reply, or the error that
 * stopped that call, on its own line.
 */
namespace Fennonia.TELREVAN.ApiClient.Example
{
    using System;
    using System.Collections.Generic;

    using Newtonsoft.Json;

    using PribeTo.LPFR.FiscalDomain.Invoice;

    /// <summary>Primer: poziva LPFR čija je adresa u config.ini pored programa i ispisuje odgovore.</summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            // One client serves every call below.
            var client = new TelrevanApiClient();
            // The PIN is the first command-line argument, or "1234" when none is given.
            var pin = args.Length > 0 ? args[0] : "1234";

            // Each call goes through Ispisi, so a call that throws prints its error and the next
            // call still runs.
            Ispisi("PosaljiPIN", () => client.PosaljiPIN(pin));
            Ispisi("VratiStatus", () => client.VratiStatus());
            Ispisi("GetStatus", () => client.GetStatus());
            Ispisi("GetAgentStatus", () => client.GetAgentStatus());
            Ispisi("GetEnvParameters", () => client.GetEnvParameters());
            Ispisi("ProveriStatusApija", () => client.ProveriStatusApija());
            Ispisi("NotInitializedSdc", () => client.NotInitializedSdc());
            Ispisi("InitSdc", () => client.InitSdc());
            // The sample invoice is consistent: quantity 1 at unit price 100 gives total 100,
            // which the single payment of 100 covers; each run passes a fresh Guid string as the
            // second argument.
            Ispisi("PosaljiInvoice", () => client.PosaljiInvoice(new InvoiceRequestDto
            {
                Cashier = "Primer",
                Items = new List<Items> { new Items { Name = "Hleb", Quantity = 1, UnitPrice = 100, TotalAmount = 100, Labels = new[] { "Ђ" } } },
                Payment = new List<Payments> { new Payments { Amount = 100, PaymentType = 1 } }
            }, Guid.NewGuid().ToString()));
            // ResetSmartCard returns nothing, so the lambda returns "poslato" to have something to
            // print.
            Ispisi("ResetSmartCard", () => { client.ResetSmartCard(); return "poslato"; });
        }

        private static void Ispisi(string poziv, Func<object> odgovor)
        {
            try
            {
                var rezultat = odgovor();
                // A string reply is printed as it is, and any other reply is serialized to JSON
                // first.
                Console.WriteLine($"{poziv}: {(rezultat as string ?? JsonConvert.SerializeObject(rezultat))}");
            }
            catch (Exception e)
            {
                // Only the exception message is printed, not its type or stack trace.
                Console.WriteLine($"{poziv} odbijen: {e.Message}");
            }
        }
    }
}
