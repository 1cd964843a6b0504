/*
 * Validates single fields of an SdcRequest for derived request validators. Each protected Check
 * method looks at one field or group of fields and stops at the first problem. On failure it
 * returns a ModelErrors holding one ModelError, made of a property path and one MsgCodes code; on
 * success it returns null. The string "-1" marks a field that was not supplied: mandatory fields
 * report FieldRequired2800 for it, and optional fields skip their checks. Several checks rely on
 * earlier ones, since Payment and Items are enumerated without null guards, and CheckItemLabel
 * also appends InvalidTaxLabels to the shared IAppState.Errors list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.IdentityModel.Tokens;
using PribeTo.LPFR.Api.Contracts;
using PribeTo.LPFR.Api.Model;



namespace PribeTo.LPFR.Api.Exceptions.Validators
{
  /// <summary>
  /// Class for validating Request type Sdc
  /// </summary>
  public abstract class EsirRequestValidatorAbstract
  {
    /// <summary>
    /// Shared application state. In the code shown, only CheckItemLabel reads it, using the loaded
    /// tax rates and the Errors list it appends to.
    /// </summary>
    private IAppState State { get; }

    protected EsirRequestValidatorAbstract(IPoreskaConnection connection, IAppState state)
    {
      // The state is kept for CheckItemLabel, which reads TaxRates from it and adds codes to its
      // Errors collection.
      State = state;
    }


    /// <summary>
    /// Check if invoice type is empty or invalid
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    protected ModelErrors CheckInvoiceType(SdcRequest request)
    {
      // The "-1" marker means the field was not supplied and is reported as FieldRequired2800.
      // Null and empty are reported differently, as InvalidFieldValue2805, so the order of these
      // tests decides which code the caller sees.
      if (request.invoiceType == "-1")
      {
        var error = new ModelErrors {Message = "Field is required", ModelState = new List<ModelError> {new ModelError {Property = "invoiceType", Errors = new[] { MsgCodes.FieldRequired2800 }}}};

        return error;
      }
      if (request.invoiceType == null)
      {
        var error = new ModelErrors { Message = "Field is required", ModelState = new List<ModelError> { new ModelError { Property = "invoiceType", Errors = new[] { MsgCodes.InvalidFieldValue2805 } } } };
        return error;
      }
      if (request.invoiceType == String.Empty)
      {
        var error = new ModelErrors { Message = "Field is required", ModelState = new List<ModelError> { new ModelError { Property = "invoiceType", Errors = new[] { MsgCodes.InvalidFieldValue2805 } } } };
        return error;
      }
      // Both the numeric codes "0" to "4" and the five names are accepted. The comparisons are
      // exact and case-sensitive, so "normal", " 0" or "5" fall through to InvalidFieldValue2805.
      if (request.invoiceType != "0" && request.invoiceType != "1" && request.invoiceType != "2" && request.invoiceType != "3" && request.invoiceType != "4" &&
          request.invoiceType != "Normal" && request.invoiceType != "Copy" && request.invoiceType != "Advance" && request.invoiceType != "Training" && request.invoiceType != "Proforma")
      {
        var error = new ModelErrors { Message = "Field is required", ModelState = new List<ModelError> { new ModelError { Property = "invoiceType", Errors = new[] { MsgCodes.InvalidFieldValue2805 } } } };
        return error;
      }

      // Null means the field passed. A non-null ModelErrors is the first and only error this check
      // reports.
      return null;
    }
    /// <summary>
    /// Check if transaction type is empty or invalid
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    protected ModelErrors CheckTransactionType(SdcRequest request)
    {
      // Same order as CheckInvoiceType: the missing marker first, then null, then empty, then
      // membership in the allowed set.
      if (request.transactionType == "-1")
      {

        var error = new ModelErrors { Message = "Field is required", ModelState = new List<ModelError> { new ModelError { Property = "transactionType", Errors = new[] { MsgCodes.FieldRequired2800 } } } };
        return error;
      }

      if (request.transactionType == null)
      {
        var error = new ModelErrors { Message = "Field is required", ModelState = new List<ModelError> { new ModelError { Property = "transactionType", Errors = new[] { MsgCodes.InvalidFieldValue2805 } } } };
        return error;
      }
      if (request.transactionType == String.Empty)
      {
        var error = new ModelErrors { Message = "Field is required", ModelState = new List<ModelError> { new ModelError { Property = "transactionType", Errors = new[] { MsgCodes.InvalidFieldValue2805 } } } };

        return error;
      }
      // Accepts the codes "0" and "1" or the names "Sale" and "Refund".
      // CheckReferentDocumentNumber tests some combinations only in numeric form and others only
      // by name, so the form the caller sends decides which of those rules apply.
      if (request.transactionType != "0" && request.transactionType != "1" &&
          request.transactionType != "Sale" && request.transactionType != "Refund")
      {
        var error = new ModelErrors { Message = "Field is required", ModelState = new List<ModelError> { new ModelError { Property = "transactionType", Errors = new[] { MsgCodes.InvalidFieldValue2805 } } } };

        return error;
      }

      return null;
    }

    /// <summary>
    /// Check if payment is empty 
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    protected ModelErrors CheckPayment(SdcRequest request)
    {
      // Only a null collection is rejected. An empty payment list passes here, and it also passes
      // CheckPaymentType because that loop then has nothing to enumerate.
      if (request.Payment == null)
      {
        var error = new ModelErrors { Message = "Field is required", ModelState = new List<ModelError> { new ModelError { Property = "paymentType", Errors = new[] { MsgCodes.FieldRequired2800 } } } };

        return error;
      }

      return null;
    }

    /// <summary>
    /// For each item of payment check if is emty or invalid
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    protected ModelErrors CheckPaymentType(SdcRequest request)
    {
      // Payment is enumerated without a null guard, so CheckPayment must run and succeed before
      // this method. The loop returns at the first failing entry, and later entries go unchecked.
      foreach (var item in request.Payment)
      {
        if (item.PaymentType == "-1")
        {
          var error = new ModelErrors { Message = "Field is required", ModelState = new List<ModelError> { new ModelError { Property = "paymentType", Errors = new[] { MsgCodes.FieldRequired2800 } } } };

          return error;
        }
        if (item.PaymentType == null)
        {
          var error = new ModelErrors { Message = "Field is required", ModelState = new List<ModelError> { new ModelError { Property = "paymentType", Errors = new[] { MsgCodes.InvalidFieldValue2805 } } } };

          return error;
        }
        if (item.PaymentType == String.Empty)
        {
          var error = new ModelErrors { Message = "Field is required", ModelState = new List<ModelError> { new ModelError { Property = "paymentType", Errors = new[] { MsgCodes.InvalidFieldValue2805 } } } };

          return error;
        }
        // Accepts the codes "0" to "6" and the seven names, compared case-sensitively. For
        // example, "7" or "cash" yields InvalidFieldValue2805.
        if (item.PaymentType != "Other" && item.PaymentType != "Cash" && item.PaymentType != "Card"
             && item.PaymentType != "Check" && item.PaymentType != "WireTransfer" && item.PaymentType != "Voucher" && item.PaymentType != "MobileMoney"
             && item.PaymentType != "0" && item.PaymentType != "1" && item.PaymentType != "2" && item.PaymentType != "3" && item.PaymentType != "4" && item.PaymentType != "5" && item.PaymentType != "6")
        {
          var error = new ModelErrors { Message = "Field is required", ModelState = new List<ModelError> { new ModelError { Property = "paymentType", Errors = new[] { MsgCodes.InvalidFieldValue2805 } } } };
          return error;
        }
      }

      return null;
    }



    /// <summary>
    /// If Cashier is not empty check for maximum lenght
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    protected ModelErrors CheckCashier(SdcRequest request)
    {
      // Cashier is optional, so null passes. The "-1" marker gets no special handling here and
      // passes as a two-character value.
      if (request.cashier == null)
      {
        return null;
      }
      
        // Fifty characters are allowed; fifty-one yields FieldOutOfRange2804.
        if (request.cashier.Length > 50)
        {
          var error = new ModelErrors { Message = "Field is out of range", ModelState = new List<ModelError> { new ModelError { Property = "cashier", Errors = new[] { MsgCodes.FieldOutOfRange2804 } } } };

          return error;
        }
      

     

      return null;
    }
    /// <summary>
    /// Check for valid Option if is not empty
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    protected ModelErrors CheckOptions(SdcRequest request)
    {
      if (request.Options == null)
      {
        return null;
      }
      else
      {
        // Every option is examined, and each failing entry overwrites property and error. Only the
        // last failure in enumeration order is therefore reported. Example: {"a": "", "b": "2"}
        // reports options.b with InvalidFieldValue2805.
        if (request.Options.Count > 0)
        {
          string property="";
          string error="";
          foreach (var item in request.Options)
          {
            string key = item.Key;
            string value = item.Value;

            // A null or empty value means the option was sent without a value (FieldRequired2800).
            // Otherwise only "0" and "1" are valid.
            if (string.IsNullOrEmpty(value)==true)
              {
              error = MsgCodes.FieldRequired2800;
                property = "options."+key;
              }
              else if (value!="0" && value!="1")
              {
              property = "options." + key;
              error = MsgCodes.InvalidFieldValue2805;
            }
          }
          
            // An empty error string means no option failed. A passing option after a failing one
            // does not clear the earlier failure, because error is only ever assigned, never
            // reset.
            if (error!="")
            {
              var er = new ModelErrors { Message = "Field is required", ModelState = new List<ModelError> { new ModelError { Property = property, Errors = new[] { error } } } };
              return er;
            }

         

        }
      }

      return null;
    }
    /// <summary>
    /// Check for buyer if request business is B2B
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    protected ModelErrors CheckB2B(SdcRequest request)
    {
      // Buyer id given without a cost center: the id only has to be non-empty, and no length limit
      // is applied on this path.
      if (request.buyerId != "-1" && request.buyerCostCenterId == "-1")
      {
        if (request.buyerId == String.Empty)
        {
          var error = new ModelErrors { Message = "Field is required", ModelState = new List<ModelError> { new ModelError { Property = "buyerId", Errors = new[] { MsgCodes.InvalidFieldValue2805 } } } };

          return error;
        }
        return null;
      }

      // When a cost center is present, it must be non-empty and at most 50 characters. A buyer id
      // then becomes mandatory, non-empty and at most 20 characters. Example: cost center "CC1"
      // with buyerId "-1" yields FieldRequired2800 on buyerId.
      if (request.buyerCostCenterId != "-1")
      {
        if (request.buyerCostCenterId == String.Empty)
        {
          var error = new ModelErrors { Message = "Field is required", ModelState = new List<ModelError> { new ModelError { Property = "buyerCostCenterId", Errors = new[] { MsgCodes.InvalidFieldValue2805 } } } };

          return error;
        }
        // Fifty characters pass; fifty-one yield FieldTooLong2801, a different code from the
        // FieldOutOfRange2804 used for the buyer id length below.
        if (request.buyerCostCenterId.Length>50)
        {
          var error = new ModelErrors { Message = "Field is to long", ModelState = new List<ModelError> { new ModelError { Property = "buyerCostCenterId", Errors = new[] { MsgCodes.FieldTooLong2801 } } } };

          return error;
        }
        if (request.buyerId == "-1")
        {
          var error = new ModelErrors { Message = "Field is required", ModelState = new List<ModelError> { new ModelError { Property = "buyerId", Errors = new[] { MsgCodes.FieldRequired2800 } } } };

          return error;
        }
        if (request.buyerId != "-1" && request.buyerId == String.Empty)
        {
          var error = new ModelErrors { Message = "Field is required", ModelState = new List<ModelError> { new ModelError { Property = "buyerId", Errors = new[] { MsgCodes.InvalidFieldValue2805 } } } };

          return error;
        } 
        // A 20-character buyer id passes; 21 characters yield FieldOutOfRange2804.
        if (request.buyerId.Length>20)
        {
          var error = new ModelErrors { Message = "Field is required", ModelState = new List<ModelError> { new ModelError { Property = "buyerId", Errors = new[] { MsgCodes.FieldOutOfRange2804 } } } };

          return error;
        }
        
      }
      else
      {
        if (request.buyerId != "-1" && request.buyerId == String.Empty)
        {
          var error = new ModelErrors { Message = "Field is required", ModelState = new List<ModelError> { new ModelError { Property = "buyerId", Errors = new[] { MsgCodes.InvalidFieldValue2805 } } } };

          return error;
        }

        if (request.buyerId != "-1")
        {
          var error = new ModelErrors { Message = "Field is required", ModelState = new List<ModelError> { new ModelError { Property = "buyerId", Errors = new[] { MsgCodes.InvalidFieldValue2805 } } } };

          return error;
        }

      }
      return null;
    }

    /// <summary>
    /// Check that referent number is set if invoice type is Normal and transaction type is Refund, or invoice type is Copy and transaction type is Sale
    /// If referent number is not empty check for valid data if invoice type is Normal and transaction type is Sale
    /// If referent number is not empty check for valid format if invoice type is Normal and transaction type is Refund
    /// Check for maximum length
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    protected ModelErrors CheckReferentDocumentNumber(SdcRequest request)
    {
      // Numeric form of a normal ("0") refund ("1"): a reference number is required, and null or
      // empty yields InvalidFieldValue2805. IsNullOrEmpty here is the extension imported from
      // Microsoft.IdentityModel.Tokens, applied to the string as a character sequence.
      if (request.invoiceType == "0" && request.transactionType=="1" && request.referentDocumentNumber.IsNullOrEmpty())
      {
        var error = new ModelErrors { Message = "Field is required", ModelState = new List<ModelError> { new ModelError { Property = "referentDocumentNumber", Errors = new[] { MsgCodes.InvalidFieldValue2805 } } } };

        return error;
      }
      // Named form of a copy sale also requires a reference. The following check additionally
      // rejects the "-1" marker for this combination.
      if (request.invoiceType == "Copy" && request.transactionType == "Sale" && request.referentDocumentNumber.IsNullOrEmpty())
      {
        var error = new ModelErrors { Message = "Field is required", ModelState = new List<ModelError> { new ModelError { Property = "referentDocumentNumber", Errors = new[] { MsgCodes.InvalidFieldValue2805 } } } };

        return error;
      }

      if (request.invoiceType == "Copy" && request.transactionType == "Sale" && request.referentDocumentNumber == "-1")
      {
        var error = new ModelErrors { Message = "Field is required", ModelState = new List<ModelError> { new ModelError { Property = "referentDocumentNumber", Errors = new[] { MsgCodes.InvalidFieldValue2805 } } } };

        return error;
      }

      // For a numeric normal sale, a reference is optional, but if sent it must mix kinds of
      // characters. All letters or all digits is rejected with InvalidDataFormat2806, and the
      // whole string must also pass ValidatorHelper.IsAllLettersOrDigitsDozvoljenaCrtica. Example:
      // "12345678" fails as all digits.
      if (request.invoiceType == "0" && request.transactionType == "0" && !request.referentDocumentNumber.IsNullOrEmpty())
      {
        var invalidData = ValidatorHelper.IsAllLetters(request.referentDocumentNumber);
        if (invalidData)
        {
          var error = new ModelErrors { Message = "Field invalid data format", ModelState = new List<ModelError> { new ModelError { Property = "referentDocumentNumber", Errors = new[] { MsgCodes.InvalidDataFormat2806 } } } };
          return error;
        }

        var invalidData2 = ValidatorHelper.IsAllDigits(request.referentDocumentNumber);
        if (invalidData2)
        {
          var error = new ModelErrors { Message = "Field invalid data format", ModelState = new List<ModelError> { new ModelError { Property = "referentDocumentNumber", Errors = new[] { MsgCodes.InvalidDataFormat2806 } } } };
          return error;
        }

        var validData = ValidatorHelper.IsAllLettersOrDigitsDozvoljenaCrtica(request.referentDocumentNumber);
        if (!validData)
        {
          var error = new ModelErrors { Message = "Field invalid data format", ModelState = new List<ModelError> { new ModelError { Property = "referentDocumentNumber", Errors = new[] { MsgCodes.InvalidDataFormat2806 } } } };
          return error;
        }
      }


      if (request.invoiceType == "Copy" && request.transactionType == "Sale" && request.referentDocumentNumber.IsNullOrEmpty())
      {
        var error = new ModelErrors { Message = "Field is required", ModelState = new List<ModelError> { new ModelError { Property = "referentDocumentNumber", Errors = new[] { MsgCodes.FieldRequired2800 } } } };

        return error;
      }

      // Named normal refund: a missing reference yields FieldRequired2800, whereas the numeric
      // form of the same combination above yields InvalidFieldValue2805.
      if (request.invoiceType == "Normal" && request.transactionType == "Refund" && request.referentDocumentNumber.IsNullOrEmpty())
      {
        var error = new ModelErrors { Message = "Field is required", ModelState = new List<ModelError> { new ModelError { Property = "referentDocumentNumber", Errors = new[] { MsgCodes.FieldRequired2800 } } } };

        return error;
      }

      // Numeric normal refund: the reference must split on '-' into at least two parts, and the
      // first two parts must be exactly 8 characters each. Any further parts are not checked.
      // Example: "AB12CD34-EF56GH78-42" passes, while "AB12CD3-EF56GH78" fails with
      // InvalidDataFormat2806.
      if (request.invoiceType == "0" && request.transactionType == "1" && !request.referentDocumentNumber.IsNullOrEmpty())
      {
        var parts = request.referentDocumentNumber.Split('-');

        if (parts.Length < 2 || parts[0].Length!=8 || parts[1].Length!=8)
        {
          var error = new ModelErrors { Message = "Field is required", ModelState = new List<ModelError> { new ModelError { Property = "referentDocumentNumber", Errors = new[] { MsgCodes.InvalidDataFormat2806 } } } };

          return error;
        }
      }

      if (request.invoiceType == "0" && request.transactionType=="0" && !request.referentDocumentNumber.IsNullOrEmpty() && request.referentDocumentNumber.Length >50)
      {
        var error = new ModelErrors { Message = "Field is required", ModelState = new List<ModelError> { new ModelError { Property = "referentDocumentNumber", Errors = new[] { MsgCodes.FieldOutOfRange2804 } } } };

        return error;
      }
      // The 50-character cap applies to any non-empty reference, whatever the invoice and
      // transaction type.
      if (!request.referentDocumentNumber.IsNullOrEmpty() && request.referentDocumentNumber.Length > 50)
      {
        var error = new ModelErrors { Message = "Field is required", ModelState = new List<ModelError> { new ModelError { Property = "referentDocumentNumber", Errors = new[] { MsgCodes.FieldOutOfRange2804 } } } };

        return error;
      }
      return null;
    }
    /// <summary>
    /// If invoice type is Normal and transaction type is Sale and referent DT is set check for valid data
    /// If transaction type is Sale then referent DT is not mandatory field
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    protected ModelErrors CheckReferentDocumentDT(SdcRequest request)
    {
      // Only a numeric normal sale with a supplied reference date is validated. Every other
      // combination, including the named "Normal"/"Sale" form, returns null without checks.
      if (request.invoiceType == "0" && request.transactionType == "0" && request.referentDocumentDt != "-1")
      {
        // The all-letters and all-digits tests use the trimmed value. The allowed-character test
        // and the date parse below use the untrimmed string.
        var invalidData = ValidatorHelper.IsAllLetters(request.referentDocumentDt.Trim());
        if (invalidData)
        {
          var error = new ModelErrors { Message = "Field invalid data format", ModelState = new List<ModelError> { new ModelError { Property = "referentDocumentDT", Errors = new[] { MsgCodes.InvalidFieldValue2805 } } } };
          return error;
        }
        var invalidData2 = ValidatorHelper.IsAllDigits(request.referentDocumentDt.Trim());
        if (invalidData2)
        {
          var error = new ModelErrors { Message = "Field invalid data format", ModelState = new List<ModelError> { new ModelError { Property = "referentDocumentDT", Errors = new[] { MsgCodes.InvalidFieldValue2805 } } } };
          return error;
        }

        var validData = ValidatorHelper.IsAllLettersOrDigitsDozvoljeneZaDatumReferentDt(request.referentDocumentDt);
        if (!validData)
        {
          var error = new ModelErrors { Message = "Field invalid data format", ModelState = new List<ModelError> { new ModelError { Property = "referentDocumentDT", Errors = new[] { MsgCodes.InvalidFieldValue2805 } } } };
          return error;
        }
        // The parsed value is discarded; only whether Convert.ToDateTime succeeds matters. That
        // overload parses with the current thread culture, so the accepted date layouts follow the
        // server's culture settings. Any exception is mapped to InvalidFieldValue2805.
        try
        {
          if (request.transactionType == "0")
          {
            var time = Convert.ToDateTime(request.referentDocumentDt);
          }
        }
        catch (Exception e)
        {
          var error = new ModelErrors { Message = "Field is required", ModelState = new List<ModelError> { new ModelError { Property = "referentDocumentDT", Errors = new[] { MsgCodes.InvalidFieldValue2805 } } } };

          return error;
        }
      }


      return null;
    }

    /// <summary>
    ///  If date and time of issue is set check for valid data
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    protected ModelErrors CheckDateTimeOfIssue(SdcRequest request)
    {
      // Date of issue is optional through "-1". When given, it goes through the same three
      // character tests as the reference date, but it is never parsed as a date here.
      if (request.dateAndTimeOfIssue != "-1")
      {
        var invalidData = ValidatorHelper.IsAllLetters(request.dateAndTimeOfIssue);
        if (invalidData)
        {
          var error = new ModelErrors
          {
            Message = "Field is required",
            ModelState = new List<ModelError> { new ModelError { Property = "dateAndTimeOfIssue", Errors = new[] { MsgCodes.InvalidFieldValue2805 } } }
          };


          return error;
        }

        var invalidData2 = ValidatorHelper.IsAllDigits(request.dateAndTimeOfIssue);
        if (invalidData2)
        {
          var error = new ModelErrors
          {
            Message = "Field is required",
            ModelState = new List<ModelError> { new ModelError { Property = "dateAndTimeOfIssue", Errors = new[] { MsgCodes.InvalidFieldValue2805 } } }
          };


          return error;
        }

        // The allowed-character helper differs from the one used for referentDocumentDt, so the
        // two date fields may accept different character sets.
        var validData = ValidatorHelper.IsAllLettersOrDigitsDozvoljeneZaDatum(request.dateAndTimeOfIssue);
        if (!validData)
        {
          var error = new ModelErrors
          {
            Message = "Field is required",
            ModelState = new List<ModelError> { new ModelError { Property = "dateAndTimeOfIssue", Errors = new[] { MsgCodes.InvalidFieldValue2805 } } }
          };


          return error;
        }

      }
      return null;
    }

    /// <summary>
    /// Check if invoice number is not set to -1  if is not empty check for max lenfht
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    protected ModelErrors CheckInvoiceNumber(SdcRequest request)
    {

      // Invoice number is optional through "-1", which returns success before any other test.
      if (request.invoiceNumber == "-1")
      {
        return null;
      }
      if (request.invoiceNumber.IsNullOrEmpty())
      {
        var error = new ModelErrors { Message = "Field is required", ModelState = new List<ModelError> { new ModelError { Property = "invoiceNumber", Errors = new[] { MsgCodes.InvalidFieldValue2805 } } } };

        return error;
      }
      // Up to 60 characters are allowed; 61 yield FieldOutOfRange2804.
      if (request.invoiceNumber.Length>60)
      {
        var error = new ModelErrors { Message = "Field is out of range", ModelState = new List<ModelError> { new ModelError { Property = "invoiceNumber", Errors = new[] { MsgCodes.FieldOutOfRange2804 } } } };

        return error;
      }

      return null;
    }

    /// <summary>
    /// Check for each item if gtin is not empty for max lenght and that length is not below 8 mark
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    protected ModelErrors CheckItemGtin(SdcRequest request)
    {
      // Items is read without a null check, so callers must ensure it is set. The same holds for
      // the name, quantity, label, unit price and total amount checks.
      if (request.Items.Count>0)
      {
        foreach (var item in request.Items)
        {
          // GTIN is optional per item: "-1" skips this item and moves on to the next one rather
          // than ending the loop.
          if (item.gtin=="-1")
          {
            continue;
          }
        
          if (item.gtin.IsNullOrEmpty())
          {
            var error = new ModelErrors { Message = "Field is required", ModelState = new List<ModelError> { new ModelError { Property = "items[0].gtin", Errors = new[] { MsgCodes.InvalidFieldValue2805 } } } };
            return error;
          }

          // Allowed length is 8 to 14 characters inclusive. A 13-character value passes, while 7
          // or 15 characters yield InvalidFieldLength2803. The content is not checked for digits.
          if (item.gtin.Length<8)
          {
            var error = new ModelErrors { Message = "Field is required", ModelState = new List<ModelError> { new ModelError { Property = "items[0].gtin", Errors = new[] { MsgCodes.InvalidFieldLength2803 } } } };
            return error;
          }

          if (item.gtin.Length>14)
          {
            var error = new ModelErrors { Message = "Field is required", ModelState = new List<ModelError> { new ModelError { Property = "items[0].gtin", Errors = new[] { MsgCodes.InvalidFieldLength2803 } } } };
            return error;
          }
        }

      }

      return null;
    }
    /// <summary>
    ///  Check for each item if name is not empty  for max lenght 
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    protected ModelErrors CheckItemName(SdcRequest request)
    {
      if (request.Items.Count > 0)
      {
        foreach (var item in request.Items)
        {
          // Item name is mandatory: "-1" yields FieldRequired2800, empty yields
          // InvalidFieldValue2805, and more than 2048 characters yields FieldOutOfRange2804.
          if (item.name == "-1")
          {
            var error = new ModelErrors { Message = "Field is required", ModelState = new List<ModelError> { new ModelError { Property = "items[0].name", Errors = new[] { MsgCodes.FieldRequired2800 } } } };

            return error;
          }

          if (item.name == String.Empty)
          {
            var error = new ModelErrors { Message = "Field is required", ModelState = new List<ModelError> { new ModelError { Property = "items[0].name", Errors = new[] { MsgCodes.InvalidFieldValue2805 } } } };

            return error;
          }
          if (item.name.Length > 2048)
          {
            var error = new ModelErrors { Message = "Field is required", ModelState = new List<ModelError> { new ModelError { Property = "items[0].name", Errors = new[] { MsgCodes.FieldOutOfRange2804 } } } };
            return error;
          }
        }
      }

      return null;
    }

    /// <summary>
    /// Check for each item if quantity is not emty not 0 and not below 0.001 and no more than 3 decimals
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    protected ModelErrors CheckItemQuantity(SdcRequest request)
    {
      if (request.Items.Count > 0)
      {
        foreach (var item in request.Items)
        {
          if (item.quantity=="-1")
          {
            var error = new ModelErrors { Message = "Field is required", ModelState = new List<ModelError> { new ModelError { Property = "items[0].quantity", Errors = new[] { MsgCodes.FieldRequired2800 } } } };

            return error;
          }

          if (item.quantity == String.Empty)
          {
            var error = new ModelErrors { Message = "Field is required", ModelState = new List<ModelError> { new ModelError { Property = "items[0].quantity", Errors = new[] { MsgCodes.InvalidFieldValue2805 } } } };
            return error;
          }
          // Only the exact text "0" is caught here. Values such as "0.0" or "0.000" parse to zero
          // and are rejected further down as FieldOutOfRange2804 instead.
          if (item.quantity=="0")
          {
            var error = new ModelErrors { Message = "Field is required", ModelState = new List<ModelError> { new ModelError { Property = "items[0].quantity", Errors = new[] { MsgCodes.InvalidFieldValue2805 } } } };
            return error;
          }

          decimal quantity;

         
          try
          {
            // The "en" culture fixes '.' as the decimal separator regardless of the server
            // culture. This overload also accepts group separators, so "1,5" reads as 15 rather
            // than failing. Unparseable or overflowing text throws and is mapped to
            // InvalidFieldValue2805.
            quantity = Convert.ToDecimal(item.quantity, CultureInfo.GetCultureInfo("en"));
          }
          catch (Exception e)
          {
            var error = new ModelErrors { Message = "Field is required", ModelState = new List<ModelError> { new ModelError { Property = "items[0].quantity", Errors = new[] { MsgCodes.InvalidFieldValue2805 } } } };
            return error;
          }

          // The smallest accepted quantity is 0.001, so zero and negative quantities fail.
          // Example: "0.0005" parses to 0.0005, which is below 0.001 and yields
          // FieldOutOfRange2804.
          if (quantity<0.001m)
          {
            var error = new ModelErrors { Message = "Field is required", ModelState = new List<ModelError> { new ModelError { Property = "items[0].quantity", Errors = new[] { MsgCodes.FieldOutOfRange2804 } } } };

            return error;
          }
          
          // The decimal-places test runs only on values already inside the range, and it reports
          // the same FieldOutOfRange2804 code as the range test.
          if (ValidatorHelper.IsMoreThan3Decimals(quantity))
          {
            var error = new ModelErrors { Message = "Field is required", ModelState = new List<ModelError> { new ModelError { Property = "items[0].quantity", Errors = new[] { MsgCodes.FieldOutOfRange2804 } } } };
            return error;
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Check for each item if label is not empty and first label is a valid label
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    protected ModelErrors CheckItemLabel(SdcRequest request)
    {
      if (request.Items.Count > 0)
      {
        foreach (var item in request.Items)
        {
          // A null labels array and an empty array both yield FieldRequired2800. The second test
          // also covers the null case, so null reaches the same code either way.
          if (item.Labels == null)
          {
            var error = new ModelErrors { Message = "Field is required", ModelState = new List<ModelError> { new ModelError { Property = "items[0].labels[0]", Errors = new[] { MsgCodes.FieldRequired2800 } } } };
            return error;
          }

          if (item.Labels.IsNullOrEmpty())
          {
            var error = new ModelErrors { Message = "Field is required", ModelState = new List<ModelError> { new ModelError { Property = "items[0].labels[0]", Errors = new[] { MsgCodes.FieldRequired2800 } } } };

            return error;
          }

          // Only the first label is validated, and later labels are never examined. If the first
          // element is null, all label checks are skipped for that item.
          if (item.Labels.Length > 0)
          {
            var element = item.Labels[0];
            if (element != null)
            {
              if (element == string.Empty)
              {
                var error = new ModelErrors { Message = "Field is required", ModelState = new List<ModelError> { new ModelError { Property = "items[0].labels[0]", Errors = new[] { MsgCodes.InvalidFieldValue2805 } } } };

                return error;
              }

              // Each tax-label failure records MsgCodes.InvalidTaxLabels in the shared
              // State.Errors at most once. The Any/Contains test matches any existing entry that
              // contains the code as a substring, so repeated failures do not add duplicates. The
              // same code is also returned in the ModelErrors.
              if (ValidatorHelper.IsAllDigits(element))
              {
                if (!State.Errors.Any(x => x.Contains(MsgCodes.InvalidTaxLabels)))
                {
                  State.Errors.Add(MsgCodes.InvalidTaxLabels);
                }
                var error = new ModelErrors { Message = "Field is required", ModelState = new List<ModelError> { new ModelError { Property = "items[0].labels[0]", Errors = new[] { MsgCodes.InvalidTaxLabels } } } };
                return error;
              }

              if (!ValidatorHelper.IsAllLettersOrDigits(element))
              {
                if (!State.Errors.Any(x => x.Contains(MsgCodes.InvalidTaxLabels)))
                {
                  State.Errors.Add(MsgCodes.InvalidTaxLabels);
                }
                var error = new ModelErrors { Message = "Field is required", ModelState = new List<ModelError> { new ModelError { Property = "items[0].labels[0]", Errors = new[] { MsgCodes.InvalidTaxLabels } } } };
                return error;
              }

              // The last test compares the label with State.TaxRates.AllTaxRates, so the result
              // depends on the tax rates currently loaded in the application state, not only on
              // the request.
              if (!ValidatorHelper.IsValidLabel(element, State.TaxRates.AllTaxRates))
              {
                if (!State.Errors.Any(x => x.Contains(MsgCodes.InvalidTaxLabels)))
                {
                  State.Errors.Add(MsgCodes.InvalidTaxLabels);
                }
                var error = new ModelErrors { Message = "Field is required", ModelState = new List<ModelError> { new ModelError { Property = "items[0].labels[0]", Errors = new[] { MsgCodes.InvalidTaxLabels } } } };
                return error;
              }
              
            }
          }
        }
      }
        

      return null;
    }

    /// <summary>
    /// Check for each item if unit price is not emty, is a number, is not above maximum and has no more than 2 decimals
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    protected ModelErrors CheckItemUnitPrice(SdcRequest request)
    {
      if (request.Items.Count > 0)
      {
        foreach (var item in request.Items)
        {
          // Unit price is mandatory: "-1" yields FieldRequired2800, and empty yields
          // InvalidFieldValue2805.
          if (item.unitPrice == "-1")
          {
            var error = new ModelErrors { Message = "Field is required", ModelState = new List<ModelError> { new ModelError { Property = "items[0].unitPrice", Errors = new[] { MsgCodes.FieldRequired2800 } } } };
            return error;
          }
          if (item.unitPrice == String.Empty)
          {
            var error = new ModelErrors { Message = "Field is required", ModelState = new List<ModelError> { new ModelError { Property = "items[0].unitPrice", Errors = new[] { MsgCodes.InvalidFieldValue2805 } } } };
            return error;
          }

          decimal unitPrice;
          try
          {
            
            // Uses the same parsing rules as quantity: fixed "en" separators, group separators
            // accepted, and any parse or overflow exception mapped to InvalidFieldValue2805.
            unitPrice = Convert.ToDecimal(item.unitPrice, CultureInfo.GetCultureInfo("en"));
          }
          catch (Exception e)
          {
            var error = new ModelErrors { Message = "Field is required", ModelState = new List<ModelError> { new ModelError { Property = "items[0].unitPrice", Errors = new[] { MsgCodes.InvalidFieldValue2805 } } } };

            return error;
          }


          // The upper bound is 99999999999999.99, meaning 14 integer digits and two decimals.
          // There is no lower bound, so zero and negative prices pass. Example: "100000000000000"
          // exceeds the bound and yields FieldOutOfRange2804.
          if (unitPrice>99999999999999.99m)
          {
            var error = new ModelErrors { Message = "Field is required", ModelState = new List<ModelError> { new ModelError { Property = "items[0].unitPrice", Errors = new[] { MsgCodes.FieldOutOfRange2804 } } } };
            return error;
          }
         
          // The decimal-places rule is reported with the same FieldOutOfRange2804 code as the
          // upper bound.
          if (ValidatorHelper.IsMoreThan2Decimals(unitPrice))
          {
            var error = new ModelErrors { Message = "Field is required", ModelState = new List<ModelError> { new ModelError { Property = "items[0].unitPrice", Errors = new[] { MsgCodes.FieldOutOfRange2804 } } } };
            return error;
          }
        }
        
      }
      return null;
    }

    /// <summary>
    /// Check for each item if total amount is not emty, is a number, is not above maximum and has no more than 2 decimals
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    protected ModelErrors CheckItemTotalAmount(SdcRequest request)
    {
      if (request.Items.Count > 0)
      {
        foreach (var item in request.Items)
        {
          // Total amount follows the same sequence as unit price: the missing marker, empty,
          // parse, upper bound, then decimal places.
          if (item.totalAmount == "-1")
          {
            var error = new ModelErrors { Message = "Field is required", ModelState = new List<ModelError> { new ModelError { Property = "items[0].totalAmount", Errors = new[] { MsgCodes.FieldRequired2800 } } } };
            return error;
          }

          if (item.totalAmount == String.Empty)
          {
            var error = new ModelErrors { Message = "Field is required", ModelState = new List<ModelError> { new ModelError { Property = "items[0].totalAmount", Errors = new[] { MsgCodes.InvalidFieldValue2805 } } } };

            return error;
          }

          decimal totalAmount;
          try
          {
            totalAmount = Convert.ToDecimal(item.totalAmount, CultureInfo.GetCultureInfo("en"));
          }
          catch (Exception e)
          {
            var error = new ModelErrors { Message = "Field is required", ModelState = new List<ModelError> { new ModelError { Property = "items[0].totalAmount", Errors = new[] { MsgCodes.InvalidFieldValue2805 } } } };

            return error;
          }
          // Same bound as unit price, and again no lower bound, so negative line totals pass this
          // check.
          if (totalAmount>99999999999999.99m)
          {
            var error = new ModelErrors { Message = "Field is required", ModelState = new List<ModelError> { new ModelError { Property = "items[0].totalAmount", Errors = new[] { MsgCodes.FieldOutOfRange2804 } } } };
            return error;
          }
          
          if (ValidatorHelper.IsMoreThan2Decimals(totalAmount))
          {
            var error = new ModelErrors { Message = "Field is required", ModelState = new List<ModelError> { new ModelError { Property = "items[0].totalAmount", Errors = new[] { MsgCodes.FieldOutOfRange2804 } } } };
            return error;
          }
        }
      }
      return null;
    }
  }
}
