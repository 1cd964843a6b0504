/*
 * Holds a status snapshot as a plain property bag with no behaviour. Every member is an
 * auto-property, so strings stay null and the DateTime fields stay at default(DateTime) until
 * something assigns them. Counts and sizes such as the unsent total, Sum, Limit, Ratio and
 * FreeSpace are strings, so arithmetic on them needs parsing first.
 */
using System;

namespace PribeTo.LPFR.FiscalDomain
{
    public class AgentStatus
    {
        public string Verzija { get; set; }
        public DateTime DatumVremeTELREVAN { get; set; }
        public string ProizvodjacSoftvera { get; set; }
        public string SerijskiBroj { get; set; }
        public string JedinstveniId { get; set; }
        public string NazivPL { get; set; }
        public string NazivProdajnogMesta { get; set; }
        public string Adresa { get; set; }
        public string PIB { get; set; }
        public bool PovezanNaInternet { get; set; }
        public bool UbacenaSmartKartica { get; set; }
        public string PoslednjiOdstampanRacun { get; set; }
        public string PoslednjeSlanjeRacuna { get; set; }
        public string BrojNeposlatihRacuna { get; set; }
        public string Sum { get; set; }
        public string Limit { get; set; }
        public string Ratio { get; set; }
        public string FreeSpace { get; set; }
        public DateTime ExpireDate { get; set; }
    }
}
