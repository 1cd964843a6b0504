using System;
using PribeTo.LPFR.Api.Contracts;
using PribeTo.LPFR.Api.Model;

namespace PribeTo.LPFR.Api.Exceptions.Validators
{
  /// <summary>
  /// Validates one Sdc request with the checks of <see cref="EsirRequestValidatorAbstract"/>, in their order
  /// </summary>
  public sealed class EsirValidator : EsirRequestValidatorAbstract
  {
    private readonly SdcRequest _request;

    public EsirValidator(SdcRequest request, IPoreskaConnection connection, IAppState state) : base(connection, state)
    {
      _request = request;
    }

    /// <summary>
    /// Runs the checks; with stopAtFirstError the first failing check's errors, else all failing checks' entries in one
    /// </summary>
    /// <returns>null when every check passes</returns>
    public ModelErrors Validate(bool stopAtFirstError)
    {
      // The array order is the order errors are reported in; with stopAtFirstError, an earlier
      // failing check hides every later one.
      var checks = new Func<SdcRequest, ModelErrors>[]
      {
        CheckInvoiceType, CheckTransactionType, CheckPayment, CheckPaymentType, CheckCashier, CheckOptions, CheckB2B,
        CheckReferentDocumentNumber, CheckReferentDocumentDT, CheckDateTimeOfIssue, CheckInvoiceNumber, CheckItemGtin,
        CheckItemName, CheckItemQuantity, CheckItemLabel, CheckItemUnitPrice, CheckItemTotalAmount
      };

      ModelErrors result = null;
      foreach (var check in checks)
      {
        var errors = check(_request);
        if (errors == null)
          continue;
        if (stopAtFirstError)
          return errors;
        // The first failing check's ModelErrors object becomes the result, and later checks'
        // entries are appended to its ModelState.
        if (result == null)
          result = errors;
        else
          result.ModelState.AddRange(errors.ModelState);
      }

      return result;
    }
  }
}
