/*
 * Renders a receipt journal as plain text from an invoice request and its response, appended line
 * by line into one StringBuilder. JournalHelper supplies the 40-column layout pieces. The sections
 * come in a fixed order: header banner, seller data, optional request fields, invoice kind, items,
 * totals and payments, tax breakdown, server time and counters, then the closing banner.
 * requestDto.Items, requestDto.Payment and response.TaxItems are walked with foreach, so a null
 * list throws NullReferenceException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using PribeTo.LPFR.FiscalDomain.Invoice;

namespace PribeTo.LPFR.FiscalDomain.ValueObjects
{
    public class Journal
    {
        /// <summary>
        /// Serbian Latin culture for N2 amounts, which uses a dot as group separator and a comma
        /// for decimals, so 1234.5 prints as 1.234,50.
        /// </summary>
        private readonly CultureInfo myCIintl = new CultureInfo("sr-Latn-RS", false);

        /// <summary>
        /// Two-letter Latin sequences mapped to one Cyrillic letter, in each capitalisation listed.
        /// They are checked before the single-letter table, so "nj" becomes њ rather than н
        /// followed by ј.
        /// </summary>
        private static readonly Dictionary<string, string> dvoslovi = new Dictionary<string, string>
        {
            { "lj", "љ" }, { "Lj", "Љ" }, { "LJ", "Љ" }, { "lJ", "Љ" },
            { "nj", "њ" }, { "Nj", "Њ" }, { "NJ", "Њ" }, { "nJ", "Њ" },
            { "dž", "џ" }, { "Dž", "Џ" }, { "DŽ", "Џ" }, { "dŽ", "Џ" },
            { "dj", "ђ" }, { "Dj", "Ђ" }, { "DJ", "Ђ" }
        };

        /// <summary>
        /// Single Latin letters mapped to Cyrillic, with '~' as an extra key for ч. Anything not
        /// listed, including digits, spaces and letters already in Cyrillic, is copied unchanged.
        /// </summary>
        private static readonly Dictionary<char, string> slova = new Dictionary<char, string>
        {
            { 'a', "а" }, { 'A', "А" },
            { 'b', "б" }, { 'B', "Б" }, { 'c', "ц" }, { 'C', "Ц" },
            { '~', "ч" }, { 'č', "ч" }, { 'Č', "Ч" }, { 'ć', "ћ" }, { 'Ć', "Ћ" },
            { 'd', "д" }, { 'D', "Д" }, { 'đ', "ђ" }, { 'Đ', "Ђ" },
            { 'e', "е" }, { 'E', "Е" }, { 'f', "ф" }, { 'F', "Ф" },
            { 'g', "г" }, { 'G', "Г" }, { 'h', "х" }, { 'H', "Х" },
            { 'i', "и" }, { 'I', "И" }, { 'j', "ј" }, { 'J', "Ј" },
            { 'k', "к" }, { 'K', "К" }, { 'l', "л" }, { 'L', "Л" },
            { 'm', "м" }, { 'M', "М" }, { 'n', "н" }, { 'N', "Н" },
            { 'o', "о" }, { 'O', "О" }, { 'p', "п" }, { 'P', "П" },
            { 'r', "р" }, { 'R', "Р" }, { 's', "с" }, { 'S', "С" },
            { 'š', "ш" }, { 'Š', "Ш" }, { 't', "т" }, { 'T', "Т" },
            { 'u', "у" }, { 'U', "У" }, { 'v', "в" }, { 'V', "В" },
            { 'z', "з" }, { 'Z', "З" }, { 'ž', "ж" }, { 'Ž', "Ж" }
        };

        public string VratiJournalString(InvoiceRequestDto requestDto, InvoiceResponse response)
        {
            string headerJournal = JournalHelper.VratiHeaderRacuna(requestDto);
            // CRLF is written literally here, but VratiNastavakTeksta wraps long fields with
            // Environment.NewLine. On a non-Windows host one journal can therefore contain both LF
            // and CRLF breaks.
            string newLine = "\r\n";
            StringBuilder sb = new StringBuilder();
            sb.Append(headerJournal);
            sb.Append(newLine);
            sb.Append(response.TIN);
            sb.Append(newLine);
            sb.Append(response.BusinessName);
            sb.Append(newLine);
            sb.Append(response.LocationName);
            sb.Append(newLine);
            sb.Append(response.Address);
            sb.Append(newLine);
            sb.Append(response.District);
            sb.Append(newLine);
            // Optional fields print only when non-empty, because VratiNastavakTeksta reads the
            // value's Length and a null value would throw.
            if (!string.IsNullOrEmpty(requestDto.Cashier))
            {
                sb.Append(JournalHelper.VratiNastavakTeksta("Касир:", requestDto.Cashier));
                sb.Append(newLine);
            }
            if (!string.IsNullOrEmpty(requestDto.BuyerId))
            {
                sb.Append(JournalHelper.VratiNastavakTeksta("ИД купца:", requestDto.BuyerId));
                sb.Append(newLine);
            }
            if (!string.IsNullOrEmpty(requestDto.BuyerCostCenterId))
            {
                sb.Append(JournalHelper.VratiNastavakTeksta("Опционо поље купца:", requestDto.BuyerCostCenterId));
                sb.Append(newLine);
            }
            if (!string.IsNullOrEmpty(requestDto.InvoiceNumber))
            {
                sb.Append(JournalHelper.VratiNastavakTeksta("Есир број:", requestDto.InvoiceNumber));
                sb.Append(newLine);
            }
            // Refunds print the reference number and time with no emptiness check, so a refund
            // request needs both set.
            if (requestDto.TransactionType == (int)TransactionType.Refund)
            {
                sb.Append(JournalHelper.VratiNastavakTeksta("Реф. број:", requestDto.ReferentDocumentNumber));
                sb.Append(newLine);
                sb.Append(JournalHelper.VratiNastavakTeksta("Реф. време:", requestDto.ReferentDocumentDt));
                sb.Append(newLine);
            }
            sb.Append(JournalHelper.VratiVrstuRacuna(requestDto));
            sb.Append(newLine);
            sb.Append(JournalHelper.VratiDesnoSpace("Артикли"));
            sb.Append(newLine);
            sb.Append(JournalHelper.VratiString("="));
            sb.Append(newLine);
            sb.Append("Назив      Цена       Кол.        Укупно");
            sb.Append(newLine);
            foreach (Items item in requestDto.Items)
            {
                sb.Append(JournalHelper.VratiNazivArtikla(item));
                sb.Append(newLine);
                sb.Append(JournalHelper.VratiCenuArtikla(item, requestDto.TransactionType));
                sb.Append(newLine);
            }
            sb.Append(JournalHelper.VratiString("-"));
            sb.Append(newLine);
            // The printed total comes from the response, not from adding the item totals.
            sb.Append(JournalHelper.VratiNastavakTeksta("Укупан износ:", response.TotalAmount.ToString("N2", this.myCIintl)));
            sb.Append(newLine);
            decimal uplaceniIznos = 0;
            // Payments are summed while printing so the change line can compare the amount paid
            // with the response total.
            foreach (Payments item in requestDto.Payment)
            {
                uplaceniIznos += item.Amount;
                // VratiTipPlacanja already returns Cyrillic, which the converter copies unchanged.
                // An unrecognised payment type gives an empty label, so the line starts with just
                // ":".
                sb.Append(JournalHelper.VratiNastavakTeksta(ConvertLatinToCyrillic(JournalHelper.VratiTipPlacanja(item.PaymentType) + ":"), item.Amount.ToString("N2", this.myCIintl)));
                sb.Append(newLine);
            }
            // Change is printed for sales only. For example, payments of 1000 against a total of
            // 850.50 print 149,50.
            if (requestDto.TransactionType == (int)TransactionType.Sale)
            {
                sb.Append(JournalHelper.VratiNastavakTeksta("Повраћај:", JournalHelper.VratiPovracaj(uplaceniIznos, response.TotalAmount)));
                sb.Append(newLine);
            }
            sb.Append(JournalHelper.VratiString("="));
            sb.Append(newLine);
            // Copy, proforma and training receipts get this notice here as well as in the header
            // and closing banners.
            if (requestDto.InvoiceType == (int)InvoiceType.Copy || requestDto.InvoiceType == (int)InvoiceType.Proforma || requestDto.InvoiceType == (int)InvoiceType.Training)
            {
                sb.Append("ОВО НИЈЕ ФИСКАЛНИ РАЧУН");
                sb.Append(newLine);
                sb.Append(JournalHelper.VratiString("="));
                sb.Append(newLine);
            }
            sb.Append("Ознака      Име       Стопа        Порез");
            sb.Append(newLine);
            decimal sumaUPoreza = 0;
            foreach (TaxItem item in response.TaxItems)
            {
                sumaUPoreza += item.Amount;
                sb.Append(JournalHelper.VratiAnalitikuPoreskeStope(item));
                sb.Append(newLine);
            }
            sb.Append(JournalHelper.VratiString("-"));
            sb.Append(newLine);
            sb.Append(JournalHelper.VratiNastavakTeksta("Укупан износ пореза:", sumaUPoreza.ToString("N2", this.myCIintl)));
            sb.Append(newLine);
            sb.Append(JournalHelper.VratiString("="));
            sb.Append(newLine);
            // If the text does not parse, sdcDateTime stays default(DateTime) and the line shows
            // 01.01.0001. TryParse uses the current culture.
            bool convertedSDCDateTimeOk = DateTime.TryParse(response.SdcDateTime, out DateTime sdcDateTime);
            string dateTimeRacuna = sdcDateTime.ToString("dd.MM.yyyy HH:mm:ss");
            sb.Append(JournalHelper.VratiNastavakTeksta("ПФР време:", dateTimeRacuna));
            sb.Append(newLine);
            sb.Append(JournalHelper.VratiNastavakTeksta("ПФР број рачуна:", response.InvoiceNumber));
            sb.Append(newLine);
            sb.Append(JournalHelper.VratiNastavakTeksta("Бројач рачуна:", response.InvoiceCounter));
            sb.Append(newLine);
            sb.Append(JournalHelper.VratiString("="));
            sb.Append(newLine);
            sb.Append(JournalHelper.VratiVrstuRacunaKraj(requestDto));
            sb.Append(newLine);
            return sb.ToString();
        }

        /// <summary>
        /// Walks the input once. At each position it first tries the two-character substring in
        /// dvoslovi and consumes both characters on a hit; otherwise it maps the single character
        /// through slova or copies it as is. A null input gives an empty string. For example,
        /// "ključ" becomes к, then љ for "lj", then у and ч, giving "кључ".
        /// </summary>
        private static string ConvertLatinToCyrillic(string latin)
        {
            if (latin == null)
                return "";

            StringBuilder cirilica = new StringBuilder();

            for (int i = 0; i < latin.Length; i++)
            {
                // The bound check keeps Substring from reading past the end, so the last character
                // is only looked up on its own.
                if (i < latin.Length - 1 && dvoslovi.TryGetValue(latin.Substring(i, 2), out string dvoslov))
                {
                    cirilica.Append(dvoslov);
                    // Skips the digraph's second character, and the loop increment then moves past
                    // it.
                    i++;
                    continue;
                }

                char slovo = latin[i];

                if (slova.TryGetValue(slovo, out string cirilicnoSlovo))
                    cirilica.Append(cirilicnoSlovo);
                else
                    cirilica.Append(slovo);
            }

            return cirilica.ToString();
        }
    }
}
