using System.Collections.Generic;
using System.Linq;
using PribeTo.LPFR.FiscalDomain.Invoice;

namespace PribeTo.LPFR.Api.Exceptions.Validators
{
  /// <summary>
  /// Character and number rules of the request validators
  /// </summary>
  public static class ValidatorHelper
  {
    /// <summary>
    /// These are the only characters besides letters and digits that a date field may hold: hyphen,
    /// colon, dot, plus and space.
    /// </summary>
    private const string ZnakoviDatuma = "-:.+ ";

    public static bool IsAllLetters(string tekst)
    {
      // All is true for an empty string, so empty text passes every check in this class. Null text
      // throws.
      return tekst.All(char.IsLetter);
    }

    public static bool IsAllDigits(string tekst)
    {
      return tekst.All(char.IsDigit);
    }

    public static bool IsAllLettersOrDigits(string tekst)
    {
      return tekst.All(char.IsLetterOrDigit);
    }

    public static bool IsAllLettersOrDigitsDozvoljenaCrtica(string tekst)
    {
      return tekst.All(c => char.IsLetterOrDigit(c) || c == '-');
    }

    /// <summary>
    /// Letters, digits and what an ISO 8601 date and time holds besides them
    /// </summary>
    public static bool IsAllLettersOrDigitsDozvoljeneZaDatum(string tekst)
    {
      return tekst.All(c => char.IsLetterOrDigit(c) || ZnakoviDatuma.Contains(c));
    }

    public static bool IsAllLettersOrDigitsDozvoljeneZaDatumReferentDt(string tekst)
    {
      return IsAllLettersOrDigitsDozvoljeneZaDatum(tekst);
    }

    public static bool IsMoreThan2Decimals(decimal broj)
    {
      // Decimal equality ignores trailing zeros, so 1.230m passes as two decimals while 1.234m
      // (rounds to 1.23m) fails.
      return decimal.Round(broj, 2) != broj;
    }

    public static bool IsMoreThan3Decimals(decimal broj)
    {
      return decimal.Round(broj, 3) != broj;
    }

    /// <summary>
    /// The label is one of the tax rates' labels
    /// </summary>
    public static bool IsValidLabel(string label, List<TaxRates> allTaxRates)
    {
      // Only the request label is uppercased, so the stored tax-rate labels must already be
      // uppercase to match.
      return allTaxRates.SelectMany(x => x.taxCategories).SelectMany(x => x.taxRates).Any(x => x.label == label.ToUpper());
    }
  }
}
