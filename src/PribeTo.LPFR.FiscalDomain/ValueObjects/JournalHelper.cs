/*
 * Supplies the fixed-width text pieces that Journal assembles into a receipt, with every layout
 * helper measuring against maxLine. Padding is built by repeating spaces, dashes or equals signs.
 * Amounts are formatted N2 in Serbian Latin culture before being measured, so padding is computed
 * on the printed text. Most helpers do not clip an overlong line: a negative padding count just
 * adds nothing and the line runs long. Banner and label choices depend on the InvoiceType and
 * TransactionType pair, and an unlisted pair yields an empty string.
 */
using System;
using System.Globalization;
using System.Linq;
using PribeTo.LPFR.FiscalDomain.Invoice;

namespace PribeTo.LPFR.FiscalDomain.ValueObjects
{
    public static class JournalHelper
    {
        /// <summary>
        /// Receipt width in characters, used by every padding, centring and rule helper.
        /// </summary>
        private static readonly int maxLine = 40;
        private static readonly CultureInfo myCIintl = new CultureInfo("sr-Latn-RS", false);

        /// <summary>
        /// Public static mutable fields are process-wide, so a value set here is seen by every
        /// later caller on every thread.
        /// </summary>
        public static bool prometPoRefundaciji = false;

        public static decimal ukupanPorezPoAvansu = 0;

        public static decimal ukupnoUplacenoAvansom = 0;

        public static decimal preostaloAvansa = 0;

        /// <summary>
        /// Builds the label, ten spaces, the category name, five spaces and the rate with %, then
        /// right-aligns the tax amount to column 40. For example, label "A", category "ПДВ", rate
        /// 20 and amount 16.67 give a 25-character left part, "16,67", and 40−25−5 = 10 spaces. A
        /// line whose parts exceed 40 gets no padding and overflows.
        /// </summary>
        public static string VratiAnalitikuPoreskeStope(TaxItem item)
        {
            string result = item.Label + "          " + item.CategoryName + "     " + item.Rate.ToString("N2", myCIintl) + "%";

            int resultLen = result.Length;

            string amount = item.Amount.ToString("N2", myCIintl);
            string numberOfSpaces = "";

            for (int i = 0; i < maxLine - resultLen - amount.Length; i++)
                numberOfSpaces += " ";

            return result + numberOfSpaces + amount;
        }

        /// <summary>
        /// Returns paid minus total when the payment covers the total, and 0,00 otherwise, so the
        /// change never prints negative. For example, 1000 paid on 850.50 gives "149,50".
        /// </summary>
        public static string VratiPovracaj(decimal uplaceno, decimal totalAmount)
        {
            decimal povraceno = 0.00m;

            decimal ukupnoZaUplatu = totalAmount;

            if (uplaceno >= ukupnoZaUplatu)
                povraceno = uplaceno - ukupnoZaUplatu;

            return povraceno.ToString("N2", myCIintl);
        }
        /// <summary>
        /// Right-aligns nastavak after leviTekst so the line is exactly 40 characters; for example,
        /// "Касир:" (6) and "12" (2) get 32 spaces between them. If the two lengths add up to more
        /// than 40, the label and value go on separate lines instead. Both arguments are read for
        /// Length, so a null throws NullReferenceException.
        /// </summary>
        public static string VratiNastavakTeksta(string leviTekst, string nastavak)
        {
            string rekonstruisaniTekst = "";

            if (leviTekst.Length + nastavak.Length > maxLine)
                return VratiTekstUDvaReda(leviTekst, nastavak);

            int duzinaLevogTeksta = leviTekst.Length;
            int duzinaNastavkaTeksta = nastavak.Length;

            int velicinaTekstova = duzinaLevogTeksta + duzinaNastavkaTeksta;

            rekonstruisaniTekst = leviTekst + VratiSpace(maxLine - velicinaTekstova) + nastavak;

            return rekonstruisaniTekst;
        }
        /// <summary>
        /// Puts the label alone on the first line, ending it with Environment.NewLine, and
        /// right-aligns the value on the second. A value over 40 characters gets no padding.
        /// </summary>
        private static string VratiTekstUDvaReda(string leviTekst, string nastavak)
        {
            string rekonstruisaniTekst = "";

            rekonstruisaniTekst = leviTekst + Environment.NewLine;

            rekonstruisaniTekst = rekonstruisaniTekst + VratiSpace(maxLine - nastavak.Length) + nastavak;

            return rekonstruisaniTekst;
        }
        /// <summary>
        /// Repeats karakter 40 times to draw a rule, so a longer string gives a wider line.
        /// </summary>
        public static string VratiString(string karakter)
        {
            string rekonstruisaniTekst = "";

            for (int i = 0; i < maxLine; i++)
            {
                rekonstruisaniTekst = rekonstruisaniTekst + karakter;
            }

            return rekonstruisaniTekst;
        }

        /// <summary>
        /// Lays out the price row: an 11-space indent, the unit price padded to 10 columns, a
        /// space, the quantity, a space, then the line total right-aligned to 40. For example,
        /// price 150, quantity 2 and total 300 give a 27-character left part and 7 spaces before
        /// "300,00". Any TransactionType other than Sale prints the total with a leading minus,
        /// which takes one space from the padding.
        /// </summary>
        public static string VratiCenuArtikla(Items item, int requestTransactionType)
        {
            string rekonstruisaniTekst = "";

            string cena = item.UnitPrice.ToString("N2", myCIintl);

            int cenaBrojString = cena.Count();

            cena = cena + VratiSpaceCena(cenaBrojString);

            rekonstruisaniTekst = "           " + cena + " " + item.Quantity.ToString("N2", myCIintl) + " ";

            string totalAmount = item.TotalAmount.ToString("N2", myCIintl);

            int leviTekst = rekonstruisaniTekst.Count();

            int brojSl = maxLine - leviTekst;

            if (requestTransactionType == (int)TransactionType.Sale)
                return rekonstruisaniTekst + VratiSpace(brojSl - totalAmount.Length) + totalAmount;
            else
                return rekonstruisaniTekst + VratiSpace(brojSl - totalAmount.Length - 1) + "-" + totalAmount;
        }

        /// <summary>
        /// Pads a price to 10 columns. A price of 10 or more characters, such as 1.234.567,00, gets
        /// no padding and pushes the quantity right.
        /// </summary>
        public static string VratiSpaceCena(int cenabrstring)
        {
            string Space = "";

            for (int i = 0, max = 10; i < max - cenabrstring; i++)
                Space += " ";

            return Space;
        }
        /// <summary>
        /// Returns an empty string for zero or negative broj, which lets the callers pass overlong
        /// differences without failing.
        /// </summary>
        public static string VratiSpace(int broj)
        {
            string Space = "";
            for (int i = 0; i < broj; i++)
                Space += " ";
            return Space;
        }
        /// <summary>
        /// Left-aligns text in a 40-character field, and longer text comes back unchanged.
        /// </summary>
        public static string VratiDesnoSpace(string text)
        {
            int brojTextString = text.Count();
            string Space = "";

            for (int i = 0; i < maxLine - brojTextString; i++)
                Space += " ";

            return text + Space;
        }
        /// <summary>
        /// Builds the name row: GTIN and name clipped or padded to 36 characters, then a space and
        /// the first label in parentheses. For example, an empty GTIN, the name "Хлеб" and labels
        /// {"Ђ"} give "Хлеб", 32 spaces and " (Ђ)", 40 characters in all. A null GTIN is not equal
        /// to "" and concatenates as empty, so the name gets a leading space. Empty Labels print
        /// "()", and null Labels throw ArgumentNullException from FirstOrDefault.
        /// </summary>
        public static string VratiNazivArtikla(Items item)
        {
            int duzinaKolone1 = 36;

            string naziv = "";

            if (item.GTIN != "")
                naziv = item.GTIN + " " + item.Name;
            else
                naziv = item.Name;

            int duzinaNaziva = naziv.Count();

            if (duzinaNaziva > duzinaKolone1)
                naziv = naziv.Substring(0, duzinaKolone1);
            else
                naziv = naziv + VratiSpace(duzinaKolone1 - duzinaNaziva);

            return naziv + " " + "(" + item.Labels.FirstOrDefault() + ")";
        }
        /// <summary>
        /// Picks the top banner from the type pair. Normal and Advance get the fiscal banner, and
        /// Copy, Proforma and Training get the not-fiscal one, each 40 characters long. The ifs are
        /// independent, so the last match wins, and a pair outside these ten returns "", which
        /// leaves Journal's first line blank.
        /// </summary>
        public static string VratiHeaderRacuna(InvoiceRequestDto eF)
        {
            string racun = "";

            if (eF.InvoiceType == (int)InvoiceType.Normal && eF.TransactionType == (int)TransactionType.Sale)
                racun = "============ ФИСКАЛНИ РАЧУН ============";

            if (eF.InvoiceType == (int)InvoiceType.Normal && eF.TransactionType == (int)TransactionType.Refund)
                racun = "============ ФИСКАЛНИ РАЧУН ============";

            if (eF.InvoiceType == (int)InvoiceType.Copy && eF.TransactionType == (int)TransactionType.Sale)
                racun = "======= ОВО НИЈЕ ФИСКАЛНИ РАЧУН ========";

            if (eF.InvoiceType == (int)InvoiceType.Copy && eF.TransactionType == (int)TransactionType.Refund)
                racun = "======= ОВО НИЈЕ ФИСКАЛНИ РАЧУН ========";

            if (eF.InvoiceType == (int)InvoiceType.Proforma && eF.TransactionType == (int)TransactionType.Sale)
                racun = "======= ОВО НИЈЕ ФИСКАЛНИ РАЧУН ========";

            if (eF.InvoiceType == (int)InvoiceType.Proforma && eF.TransactionType == (int)TransactionType.Refund)
                racun = "======= ОВО НИЈЕ ФИСКАЛНИ РАЧУН ========";

            if (eF.InvoiceType == (int)InvoiceType.Training && eF.TransactionType == (int)TransactionType.Sale)
                racun = "======= ОВО НИЈЕ ФИСКАЛНИ РАЧУН ========";

            if (eF.InvoiceType == (int)InvoiceType.Training && eF.TransactionType == (int)TransactionType.Refund)
                racun = "======= ОВО НИЈЕ ФИСКАЛНИ РАЧУН ========";

            if (eF.InvoiceType == (int)InvoiceType.Advance && eF.TransactionType == (int)TransactionType.Sale)
                racun = "============ ФИСКАЛНИ РАЧУН ============";

            if (eF.InvoiceType == (int)InvoiceType.Advance && eF.TransactionType == (int)TransactionType.Refund)
                racun = "============ ФИСКАЛНИ РАЧУН ============";

            return racun;
        }
        /// <summary>
        /// Uses the same pairing as VratiHeaderRacuna for the closing banner. Normal and Advance
        /// get the end-of-receipt line, the other three kinds get the not-fiscal line, and unlisted
        /// pairs get an empty string.
        /// </summary>
        public static string VratiVrstuRacunaKraj(InvoiceRequestDto eF)
        {
            string racun = "";

            if (eF.InvoiceType == (int)InvoiceType.Normal && eF.TransactionType == (int)TransactionType.Sale)
                racun = "======== КРАЈ ФИСКАЛНОГ РАЧУНА =========";

            if (eF.InvoiceType == (int)InvoiceType.Normal && eF.TransactionType == (int)TransactionType.Refund)
                racun = "======== КРАЈ ФИСКАЛНОГ РАЧУНА =========";

            if (eF.InvoiceType == (int)InvoiceType.Copy && eF.TransactionType == (int)TransactionType.Sale)
                racun = "======= ОВО НИЈЕ ФИСКАЛНИ РАЧУН ========";

            if (eF.InvoiceType == (int)InvoiceType.Copy && eF.TransactionType == (int)TransactionType.Refund)
                racun = "======= ОВО НИЈЕ ФИСКАЛНИ РАЧУН ========";

            if (eF.InvoiceType == (int)InvoiceType.Proforma && eF.TransactionType == (int)TransactionType.Sale)
                racun = "======= ОВО НИЈЕ ФИСКАЛНИ РАЧУН ========";

            if (eF.InvoiceType == (int)InvoiceType.Proforma && eF.TransactionType == (int)TransactionType.Refund)
                racun = "======= ОВО НИЈЕ ФИСКАЛНИ РАЧУН ========";

            if (eF.InvoiceType == (int)InvoiceType.Training && eF.TransactionType == (int)TransactionType.Sale)
                racun = "======= ОВО НИЈЕ ФИСКАЛНИ РАЧУН ========";

            if (eF.InvoiceType == (int)InvoiceType.Training && eF.TransactionType == (int)TransactionType.Refund)
                racun = "======= ОВО НИЈЕ ФИСКАЛНИ РАЧУН ========";

            if (eF.InvoiceType == (int)InvoiceType.Advance && eF.TransactionType == (int)TransactionType.Sale)
                racun = "======== КРАЈ ФИСКАЛНОГ РАЧУНА =========";

            if (eF.InvoiceType == (int)InvoiceType.Advance && eF.TransactionType == (int)TransactionType.Refund)
                racun = "======== КРАЈ ФИСКАЛНОГ РАЧУНА =========";

            return racun;
        }
        /// <summary>
        /// Names the invoice kind and transaction, then centres the name in dashes. For example,
        /// "ПРОМЕТ ПРОДАЈА" is 14 characters, which leaves 26, so it gets 13 dashes on each side.
        /// An unlisted pair centres an empty string, giving 40 dashes.
        /// </summary>
        public static string VratiVrstuRacuna(InvoiceRequestDto eF)
        {
            string racun = "";

            if (eF.InvoiceType == (int)InvoiceType.Normal && eF.TransactionType == (int)TransactionType.Sale)
                racun = "ПРОМЕТ ПРОДАЈА";

            if (eF.InvoiceType == (int)InvoiceType.Normal && eF.TransactionType == (int)TransactionType.Refund)
                racun = "ПРОМЕТ РЕФУНДАЦИЈА";

            if (eF.InvoiceType == (int)InvoiceType.Copy && eF.TransactionType == (int)TransactionType.Sale)
                racun = "КОПИЈА ПРОДАЈА";

            if (eF.InvoiceType == (int)InvoiceType.Copy && eF.TransactionType == (int)TransactionType.Refund)
                racun = "КОПИЈА РЕФУНДАЦИЈА";

            if (eF.InvoiceType == (int)InvoiceType.Proforma && eF.TransactionType == (int)TransactionType.Sale)
                racun = "ПРЕДРАЧУН ПРОДАЈА";

            if (eF.InvoiceType == (int)InvoiceType.Proforma && eF.TransactionType == (int)TransactionType.Refund)
                racun = "ПРЕДРАЧУН РЕФУНДАЦИЈА";

            if (eF.InvoiceType == (int)InvoiceType.Training && eF.TransactionType == (int)TransactionType.Sale)
                racun = "ОБУКА ПРОДАЈА";

            if (eF.InvoiceType == (int)InvoiceType.Training && eF.TransactionType == (int)TransactionType.Refund)
                racun = "ОБУКА РЕФУНДАЦИЈА";

            if (eF.InvoiceType == (int)InvoiceType.Advance && eF.TransactionType == (int)TransactionType.Sale)
                racun = "АВАНС ПРОДАЈА";

            if (eF.InvoiceType == (int)InvoiceType.Advance && eF.TransactionType == (int)TransactionType.Refund)
                racun = "АВАНС РЕФУНДАЦИЈА";

            return VratiCrticuIliJednakoLevoIDesno(racun, "-");
        }

        /// <summary>
        /// Centres tekst between equal runs of crticajednako, halving the spare width with integer
        /// division, and an odd remainder adds one fill character on the right. For example, 13
        /// characters leave 27, 13 a side makes 39, and one more gives 40. Text of 40 or more
        /// characters gets no fill, and a fill string longer than one character makes the line
        /// wider than 40.
        /// </summary>
        public static string VratiCrticuIliJednakoLevoIDesno(string tekst, string crticajednako)
        {
            string crtice = "";

            int brojSlova = tekst.Length;

            int brojPraznih = maxLine - brojSlova;

            int brojPraznihSaStrane = brojPraznih / 2;

            string crticeSaStrane = "";

            for (int i = 0; i < brojPraznihSaStrane; i++)
            {
                crticeSaStrane = crticeSaStrane + crticajednako;
            }

            crtice = crticeSaStrane + tekst + crticeSaStrane;

            if (crtice.Length < maxLine)
                crtice = crtice + crticajednako;

            return crtice;
        }

        /// <summary>
        /// Does the same centring as VratiCrticuIliJednakoLevoIDesno, with the fill fixed to a
        /// single dash.
        /// </summary>
        public static string VratiCrticuLevoIDesno(string tekst)
        {
            string crtice = "";

            int brojSlova = tekst.Length;

            int brojPraznih = maxLine - brojSlova;

            int brojPraznihSaStrane = brojPraznih / 2;

            string crticeSaStrane = "";

            for (int i = 0; i < brojPraznihSaStrane; i++)
                crticeSaStrane = crticeSaStrane + "-";

            crtice = crticeSaStrane + tekst + crticeSaStrane;

            if (crtice.Length < maxLine)
                crtice = crtice + "-";

            return crtice;
        }

        /// <summary>
        /// Casts the int straight to PaymentType and maps each named member to its printed label. A
        /// value with no case, including an undefined number, falls to default and gives an empty
        /// string.
        /// </summary>
        public static string VratiTipPlacanja(int ef)
        {
            string nacinPlacanja = "";

            PaymentType tipPlacanja = (PaymentType)ef;

            switch (tipPlacanja)
            {
                case PaymentType.Other:
                    nacinPlacanja = "Друго безготовински плаћање";
                    break;
                case PaymentType.Cash:
                    nacinPlacanja = "Готовина";
                    break;
                case PaymentType.Card:
                    nacinPlacanja = "Платна картица";
                    break;
                case PaymentType.Check:
                    nacinPlacanja = "Чек";
                    break;
                case PaymentType.WireTransfer:
                    nacinPlacanja = "Пренос на рачун";
                    break;
                case PaymentType.Voucher:
                    nacinPlacanja = "Ваучер";
                    break;
                case PaymentType.MobileMoney:
                    nacinPlacanja = "Инстант плаћање";
                    break;
                default:
                    nacinPlacanja = "";
                    break;
            }
            return nacinPlacanja;
        }
    }
}
