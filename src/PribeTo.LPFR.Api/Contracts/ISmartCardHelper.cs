/*
 * Card-side helpers for invoices: building the payload to sign, the verification URL data and its
 * URL, the invoice response, and audit packages.
 */
using System;
using System.Collections.Generic;
using PribeTo.LPFR.Api.Utils;
using PribeTo.LPFR.FiscalDomain.Audit;
using PribeTo.LPFR.FiscalDomain.Invoice;
using PribeTo.SmartCardReader.Models;

namespace PribeTo.LPFR.Api.Contracts
{
    public interface ISmartCardHelper
    {
        string SetVerificationUrl(string data);
        /// <summary>
        /// The counters come from the card's signed answer, as split by InvoiceCounters.
        /// </summary>
        byte[] BuildVerUrlData(CertDetailsModel certModel, InvoiceCounters counters, InvoiceRequestDto request, DateTime now);
        InvoiceResponse BuildResponse(CertDetailsModel certDetailsModel, int taxGroupId, byte[] urlData, List<TaxItem> taxItems,
            InvoiceCounters counters, DateTime dtNow);
        byte[] CreatePayload(InvoiceRequestDto invoiceRequestDto, long dateTime, List<TaxItem> taxItems, string tin);
        /// <summary>
        /// Takes each field as raw bytes, the same kinds InvoiceCounters cuts out of the signed
        /// answer.
        /// </summary>
        byte[] VerificationUrlData(byte[] requestedBy, byte[] signedBy, byte[] totalCounter, byte[] transactionalTypeCounter,
            byte[] totalAmount, byte[] dateTime, byte[] invoiceType, byte[] transactionType, string buyerId, byte[] internalData,
            byte[] signature);
        AuditPackage CreatePackage(AuditData data);
    }
}
