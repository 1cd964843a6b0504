/*
 * Sets up HTTP clients to send a client certificate, found by the common name held in the shared
 * app state, and holds helpers for fiscal invoices. These helpers split item totals into tax
 * amounts per label, draw QR codes, and build invoice counter, number and suffix strings. The tax
 * calculation picks one tax-rate set by its validity date, flattens its categories into one entry
 * per label, then builds one TaxItem per label and adds to it across all items. Only the
 * certificate lookup reads IAppState; the static helpers use no state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using QRCoder;
using PribeTo.LPFR.Api.Contracts;
using PribeTo.LPFR.FiscalDomain.Invoice;

namespace PribeTo.LPFR.Api.Utils
{
    public class ApiUtil
    {
        /// <summary>
        /// Source of CertificateDetails, whose CommonName drives the certificate search.
        /// </summary>
        private readonly IAppState _state;

        public ApiUtil(IAppState state)
        {
            _state = state ?? throw new ArgumentNullException(nameof(state));
        }

        /// <summary>
        /// Changes the given handler and client in place. The certificate is only sent if the
        /// client was built over this same handler, and the handler was configured before its first
        /// request.
        /// </summary>
        public void GetClientAndHandler(HttpClientHandler handler, HttpClient client, string apiUrl)
        {
            X509Certificate2 clientCertificate = GetClientCertificate();
            // In Manual mode the handler presents only the certificates in ClientCertificates.
            handler.ClientCertificateOptions = ClientCertificateOption.Manual;
            handler.ClientCertificates.Add(clientCertificate);

            client.BaseAddress = new Uri(apiUrl);
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            client.DefaultRequestHeaders.ConnectionClose = false;
        }

        /// <summary>
        /// Searches the personal store of the current user.
        /// </summary>
        private X509Certificate2 GetClientCertificate()
        {
            using X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            var certDetailsModel = _state.CertificateDetails;
                
            // Double quotes become spaces, and Trim then removes those at the ends, so a quoted
            // name like "Shop 1" becomes Shop 1.
            var commonName = certDetailsModel.CommonName.Replace('"', ' ');
            commonName = commonName.Trim();

            // OpenExistingOnly makes Open fail if the store does not exist, instead of creating
            // it.
            store.Open(OpenFlags.OpenExistingOnly);
            // FindBySubjectName matches any subject containing the name, and validOnly false also
            // returns expired or untrusted certificates. Only the first match is used, and an
            // empty result makes the [0] index throw.
            X509Certificate2 clientCertificate = store.Certificates.Find(X509FindType.FindBySubjectName, commonName, false)[0];
            
            
            return clientCertificate;
        }


        /// <summary>
        /// TotalAmount includes tax, so each label's share is taken back out of the gross amount.
        /// Duplicate labels across items are merged into a single TaxItem.
        /// </summary>
        public List<TaxItem> CalculateTaxItems(List<TaxRates> allTaxRates, List<Items> fiscaliseItems, int transactionType, string referenceDocumentDt)
        {
            DateTime refDateTime;
            var convert = DateTime.TryParse(referenceDocumentDt, out refDateTime);

            if (transactionType == 1 && !convert)
            {
                throw new ArgumentException("Reference Date Time cannot be converted");
            }

            // Type 0 takes the newest rate set. Any other type takes the newest set valid strictly
            // before the reference date. If a type other than 1 has an unparsable date,
            // refDateTime stays DateTime.MinValue, no set matches, and the null check below
            // throws.
            var currentTaxRate = transactionType == 0 ? allTaxRates.OrderByDescending(x => x.validFrom).FirstOrDefault() : allTaxRates.OrderByDescending(x => x.validFrom).FirstOrDefault(x => x.validFrom < refDateTime);

            if (currentTaxRate == null)
            {
                throw new ArgumentException("Cannot find tax rates model");
            }

            // One flat entry per (category, rate) pair, so each label can be looked up directly.
            var taxCategories = currentTaxRate.taxCategories.SelectMany(cat => cat.taxRates,
                (cat, tr) => new 
                { 
                          Name = cat.name, 
                          CategoryType = cat.categoryType, 
                          TaxRate = tr,
                          Label = tr.label,
                          OrderId = cat.orderId
                      }).ToList();

            List<TaxItem> taxItems = new List<TaxItem>();

            foreach (Items item in fiscaliseItems)
            {
                foreach (string label in item.Labels)
                {
                    // The label was already seen on an earlier item, so this item's share is added
                    // to the existing TaxItem.
                    if (taxItems.Any(x => x.Label == label))
                    {
                        TaxItem taxItem = taxItems.FirstOrDefault(x => x.Label == label);
                        // If a label is missing from the chosen set, FirstOrDefault returns null
                        // and the member access throws.
                        decimal rate =(decimal)taxCategories.FirstOrDefault(x => x.Label == label).TaxRate.rate;
                        List<double> allRates = taxCategories.Where(tr => item.Labels.Contains(tr.Label)).Select(tr => tr.TaxRate.rate).ToList();
                        decimal rateSum = (decimal)allRates.Sum();

                        // For a total of 120 with one 20% label: 120*20/(100+20) = 20.00. For 130
                        // with labels of 10% and 20%: 130*10/130 = 10.0000 and 130*20/130 =
                        // 20.0000. Items with several labels keep 4 decimals, single-label items
                        // 2.
                        decimal taxAmount = item.Labels.Length > 1 ? Math.Round(item.TotalAmount * rate / (100 + rateSum), 4) : Math.Round(item.TotalAmount * rate / (100 + rateSum), 2);

                        if (taxItem != null)
                        {
                            taxItem.Amount += taxAmount;
                        }
                    }
                    else
                    {
                        var rate = (decimal)taxCategories.FirstOrDefault(x => x.Label == label).TaxRate.rate;
                        var allRates = taxCategories.Where(tr => item.Labels.Contains(tr.Label)).Select(tr => tr.TaxRate.rate).ToList();
                        decimal rateSum = (decimal)allRates.Sum();
                        decimal taxAmount = item.Labels.Length > 1 ? Math.Round(item.TotalAmount * rate / (100 + rateSum), 4) : Math.Round(item.TotalAmount * rate / (100 + rateSum), 2);
                        // Category type, name and order id come from the first flattened entry
                        // with this label.
                        taxItems.Add(new TaxItem
                                     {
                                         Amount = taxAmount, 
                                         Label = label,
                                         CategoryType = taxCategories.FirstOrDefault(x => x.Label == label).CategoryType,
                                         Rate = rate,
                                         CategoryName = taxCategories.FirstOrDefault(x => x.Label == label).Name,
                                         OrderId = taxCategories.FirstOrDefault(x => x.Label == label).OrderId
                                     });
                    }
                }
            }
            
            return taxItems;
        }

        /// <summary>
        /// Uses the lowest error-correction level and 20 pixels per module. The generator objects
        /// are disposed here, and the returned Bitmap belongs to the caller.
        /// </summary>
        public static Bitmap CreateQrCode(string url)
        {
            using var qrGenerator = new QRCodeGenerator();
            using var qrCodeData = qrGenerator.CreateQrCode(url, QRCodeGenerator.ECCLevel.L);
            using var qrCode = new QRCode(qrCodeData);
            return qrCode.GetGraphic(20);
        }
        /// <summary>
        /// For example 5, 12 and a suffix of "ПП" give "5/12ПП".
        /// </summary>
        public static string GenerateInvoiceCounter(int numberOfType, int total, string suffix)
        {
            return numberOfType + "/" + total + suffix;
        }
        /// <summary>
        /// The counter is reversed before reading, so on a little-endian machine big-endian bytes
        /// {0,0,0,7} become {7,0,0,0} and read as 7, giving "A-B-7". ToInt32 reads the first four
        /// bytes of the reversed array, so at least four bytes are needed.
        /// </summary>
        public static string GenerateInvoiceNumber(string requestedBy, string signedBy, byte[] counter)
        {
            var bytes = counter.Reverse().ToArray();
            var i = BitConverter.ToInt32(bytes);

            return requestedBy + "-" + signedBy + "-" + i;
        }

        /// <summary>
        /// The first letter follows the invoice type and the second follows the transaction type.
        /// Any transaction type other than Sale takes the second variant.
        /// </summary>
        public static string GetInvoiceSuffix(InvoiceType invoiceType, TransactionType transactionType)
        {
            return invoiceType switch
            {
                InvoiceType.Normal => transactionType == TransactionType.Sale ? "ПП" : "ПР",
                InvoiceType.Proforma => transactionType == TransactionType.Sale ? "РП" : "РР",
                InvoiceType.Copy => transactionType == TransactionType.Sale ? "КП" : "КР",
                InvoiceType.Training => transactionType == TransactionType.Sale ? "ОП" : "ОР",
                InvoiceType.Advance => transactionType == TransactionType.Sale ? "АП" : "АР",
                _ => throw new ArgumentOutOfRangeException(nameof(invoiceType), invoiceType, null)
            };
        }
    }
}
