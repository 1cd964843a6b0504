/*
 * Builds the binary data an invoice passes through. CreatePayload turns a request into the
 * fixed-layout payload the card signs. BuildVerUrlData packs the card's counters, internal data
 * and signature into a verification record. BuildResponse turns that record into a Base64 URL and
 * fills the response from the certificate details and counters, whose big-endian bytes are
 * reversed before BitConverter reads them. CreatePackage encrypts audit data with a fresh AES key
 * and wraps the key and IV with the card's RSA public key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using PribeTo.LPFR.Api.Contracts;
using PribeTo.LPFR.Api.Poreska;
using PribeTo.LPFR.FiscalDomain.Invoice;
using PribeTo.SmartCardReader.Interfaces;
using PribeTo.SmartCardReader.Models;
using System.Security.Cryptography;
using PribeTo.LPFR.Api.Model;
using PribeTo.LPFR.FiscalDomain.Audit;

namespace PribeTo.LPFR.Api.Utils
{
    public sealed class SmartCardHelper : ISmartCardHelper
    {
        private IAppState State { get; }
        private readonly ICardReaderService _cardReaderService;

        public SmartCardHelper(ICardReaderService cardReaderService, IAppState state)
        {
            State = state;
            _cardReaderService = cardReaderService ?? throw new ArgumentNullException(nameof(cardReaderService));
        }

        public string SetVerificationUrl(string data)
        {
            // Base64 contains '+', '/' and '=', so it is URL-encoded before it is appended to the
            // configured root.
            var encodedData = HttpUtility.UrlEncode(data);
            return State.Configuration.Endpoints.Root + encodedData;
        }

        public byte[] BuildVerUrlData(CertDetailsModel certModel,
            InvoiceCounters counters, InvoiceRequestDto request, DateTime now)
        {
            var convertedCounter = ByteUtil.ToLong(now);
            var counterInBytes = ByteUtil.DtCounterToByteArray(convertedCounter);

            var uniqueSCId = certModel.UniqueIdentifier;
            // Requester and signer are both the card identifier, right-aligned in 8 ASCII bytes.
            var requestedBy = ByteUtil.ToLengthByteArray(uniqueSCId, 8);
            var signedBy = ByteUtil.ToLengthByteArray(uniqueSCId, 8);
            // The 7-byte big-endian amount is reversed, widened to 8 bytes, decoded to a decimal
            // and re-encoded as 8 little-endian bytes. The counters are only reversed to
            // little-endian.
            var invoiceTotalAmountLitleEndian = counters.InvoiceAmount.Reverse().ToArray();
            var invoiceTotalAmount8Array = new byte[8];
            invoiceTotalAmountLitleEndian.CopyTo(invoiceTotalAmount8Array, 0);
            var value = (decimal)BitConverter.ToUInt64(invoiceTotalAmount8Array) / 10000;
            var totalAmount = ByteUtil.ConvertAmountLitleEndian(value);
            var totalCounter = counters.TransactionTotal.Reverse().ToArray();
            var transactionTypeCounter = counters.InvoicesOfType.Reverse().ToArray();
            var data = VerificationUrlData(
                requestedBy,
                signedBy,
                totalCounter,
                transactionTypeCounter,
                totalAmount,
                counterInBytes,
                counters.InvoiceType,
                counters.TransactionType,
                request.BuyerId,
                counters.InternalData,
                counters.DigitalSignature);
            return data;
        }

        public InvoiceResponse BuildResponse(
            CertDetailsModel certDetailsModel,
            int taxGroupId,
            byte[] urlData,
            List<TaxItem> taxItems,
            InvoiceCounters counters,
            DateTime dtNow
        )
        {
            // Passes the card identifier as both requester and signer.
            var invoiceNumber = ApiUtil.GenerateInvoiceNumber(
                certDetailsModel.UniqueIdentifier,
                certDetailsModel.UniqueIdentifier,
                counters.TransactionTotal);

            var invoiceCounterExtension =
                ApiUtil.GetInvoiceSuffix(
                    (InvoiceType)counters.Decryptor.GetInvoiceType(),
                    (TransactionType)counters.Decryptor.GetTransactionType());

            var invoiceAmountLittleEndian = counters.InvoiceAmount.Reverse().ToArray();
            var invoiceAmount8Array = new byte[8];
            invoiceAmountLittleEndian.CopyTo(invoiceAmount8Array, 0);
            var amount = (decimal) BitConverter.ToUInt64(invoiceAmount8Array) / 10000;

            // The counters are big-endian, so after reversing them BitConverter reads their first
            // 4 bytes as an Int32.
            var transactionTotal = counters.TransactionTotal.Reverse().ToArray();
            var bigEndianTransactionTotal = BitConverter.ToInt32(transactionTotal);

            var invoicesOfType = counters.InvoicesOfType.Reverse().ToArray();
            var bigEndianTypeCounter = BitConverter.ToInt32(invoicesOfType);

            var sdcTime = dtNow.ToString("O");
            // Replaces any 'Z' in the round-trip string with dtNow's zzz offset text.
            sdcTime = sdcTime.Replace("Z", dtNow.ToString("zzz"));
            var data = Convert.ToBase64String(urlData);
            var verificationUrl = SetVerificationUrl(data);

            return new InvoiceResponse
            {
                SdcDateTime = sdcTime,
                InvoiceCounter = ApiUtil.GenerateInvoiceCounter(bigEndianTypeCounter, bigEndianTransactionTotal, invoiceCounterExtension),
                InvoiceCounterExtension = invoiceCounterExtension,
                InvoiceNumber = invoiceNumber,
                TaxItems = taxItems,
                VerificationUrl = verificationUrl,
                Address = certDetailsModel.StreetAddress,
                District = certDetailsModel.State,
                Messages = "success",
                LocationName = certDetailsModel.OrganizationUnit,
                BusinessName = certDetailsModel.Organization,
                SignedBy = certDetailsModel.UniqueIdentifier,
                TotalAmount = amount,
                TIN = certDetailsModel.Tin,
                TaxGroupRevision = taxGroupId,
                TransactionTypeCounter = bigEndianTypeCounter,
                TotalCounter = bigEndianTransactionTotal,
                EncryptedInternalData = Convert.ToBase64String(counters.InternalData),
                Signature = Convert.ToBase64String(counters.DigitalSignature),
                Mrc = State.SettingsJson.Mrc + certDetailsModel.UniqueIdentifier,
                RequestedBy = certDetailsModel.UniqueIdentifier
            };
        }

        /// <summary>
        /// The amount is the sum of item totals. The category count comes from the same taxItems
        /// list that Create loops over, so the declared length matches the entries written.
        /// </summary>
        public byte[] CreatePayload(InvoiceRequestDto invoiceRequestDto, long dateTime, List<TaxItem> taxItems,
            string tin)
        {
            var totalAmount = invoiceRequestDto.Items.Sum(x => x.TotalAmount);
            var signedInvoiceRequest = new SignedInvoiceRequest()
            {
                BuyerTin = invoiceRequestDto.BuyerId,
                TransactionType = invoiceRequestDto.TransactionType,
                DateTimeCounter = (ulong)dateTime,
                TaxCategoriesCount = taxItems.Count,
                InvoiceAmount = totalAmount,
                TaxPayerTin = tin,
                TaxCategories = taxItems,
                InvoiceType = invoiceRequestDto.InvoiceType
            };


            var data = Create(signedInvoiceRequest);
            return data;
        }

        /// <summary>
        /// Record layout: byte 0 is version 3, 1 to 8 the requester, 9 to 16 the signer, 17 to 20
        /// the total counter, 21 to 24 the type counter, 25 to 32 the amount, 33 to 40 the time, 41
        /// the invoice type, 42 the transaction type and 43 the buyer ID length. The buyer ID,
        /// internal data, signature and a 16-byte MD5 follow.
        /// </summary>
        public byte[] VerificationUrlData(
            byte[] requestedBy, //8
            byte[] signedBy, //8
            byte[] totalCounter, //4
            byte[] transactionalTypeCounter, //4
            byte[] totalAmount, //8
            byte[] dateTime, //8
            byte[] invoiceType, //1
            byte[] transactionType, //1
            string buyerId,
            byte[] internalData,
            byte[] signature
        )
        {
            var buyerLenght = 0;
            if (!string.IsNullOrEmpty(buyerId))
            {
                buyerLenght = buyerId.Length;
            }
            // Adds 44 header bytes, the variable parts and 16 for the hash. With no buyer,
            // 256-byte internal data and a 256-byte signature, this gives 572 bytes with the hash
            // at 556.
            int totalLength = 44 + buyerLenght + signature.Length + internalData.Length + 16;
            var result = new byte[totalLength];
            var invoiceVersion = new byte[] { 3 };
            invoiceVersion.CopyTo(result, 0);

            // A missing requester or signer leaves 8 zero bytes in its slot.
            if (requestedBy == null || requestedBy.Length == 0)
            {
                var emptyArray = new byte[8];
                emptyArray.CopyTo(result, 1);
            }
            else
            {
                requestedBy.CopyTo(result, 1);
            }

            if (signedBy == null || signedBy.Length == 0)
            {
                var emptyArray = new byte[8];
                emptyArray.CopyTo(result, 9);
            }
            else
            {
                signedBy.CopyTo(result, 9);
            }

            totalCounter.CopyTo(result, 17);
            transactionalTypeCounter.CopyTo(result, 21);
            totalAmount.CopyTo(result, 25);
            dateTime.CopyTo(result, 33);
            invoiceType.CopyTo(result, 41);
            transactionType.CopyTo(result, 42);

            var lastIndex = 0;
            if (!string.IsNullOrEmpty(buyerId))
            {
                var buyerIdTypeBy = new[] { Convert.ToByte(buyerId.Length) };
                buyerIdTypeBy.CopyTo(result, 43);
                // Writes 20 zero-padded bytes here, but internal data then starts buyerLenght
                // bytes after 44 and overwrites the padding.
                var buyerByUtf = ByteUtil.StringToByteUTFLenght(buyerId, 20);
                buyerByUtf.CopyTo(result, 44);
                // Only 256- or 512-byte internal data is accepted; any other length throws. The
                // signature follows the internal data, and lastIndex sits 256 bytes past the
                // signature start.
                if (internalData.Length == 256)
                {
                    internalData.CopyTo(result, 44 + buyerLenght);
                    signature.CopyTo(result, 300 + buyerLenght);
                    lastIndex = 300 + buyerLenght + 256;
                }
                else if (internalData.Length == 512)
                {
                    internalData.CopyTo(result, 44 + buyerLenght);
                    signature.CopyTo(result, 556 + buyerLenght);
                    lastIndex = 556 + buyerLenght + 256;
                }
                else
                {
                    throw new ArgumentException($"Internal data length: {internalData.Length}");
                }

            }
            else
            {
                var emptyTypeByte = new[] { Convert.ToByte(0) };
                emptyTypeByte.CopyTo(result, 43);
                if (internalData.Length == 256)
                {
                    internalData.CopyTo(result, 44);
                    signature.CopyTo(result, 300);
                    lastIndex = 300 + 256;
                }
                else if (internalData.Length == 512)
                {
                    internalData.CopyTo(result, 44);
                    signature.CopyTo(result, 556);
                    lastIndex = 556 + 256;
                }
                else
                {
                    throw new ArgumentException($"Internal data length: {internalData.Length}");
                }
            }

            // The hash covers everything except the last 16 bytes. That is where lastIndex lands
            // when the signature is 256 bytes.
            var withoutMd5 = result.Take(result.Length - 16).ToArray();
            var md5 = ByteUtil.Md5Hash(withoutMd5);
            md5.CopyTo(result, lastIndex);
            return result;
        }

        public AuditPackage CreatePackage(AuditData data)
        {
            var package = new AuditPackage();
            // A new AES key and IV are made for each package and disposed on return.
            using var currentKey = ByteUtil.GenerateAes256Key();

            var request = InvoiceMapper.Map(data);

            var jsonRequest = Newtonsoft.Json.JsonConvert.SerializeObject(request);
            
            using (var encryptor = currentKey.CreateEncryptor())
            {
                byte[] input = Encoding.UTF8.GetBytes(jsonRequest);
                byte[] encrypted = encryptor.TransformFinalBlock(input, 0, input.Length);
                var encryptedPayload = Convert.ToBase64String(encrypted);
                package.Payload = encryptedPayload;
            }

            // The card exports a 256-byte modulus followed by the exponent.
            var publicKey = _cardReaderService.ExportPublicKey();
            var publicKeyModulus = publicKey.Take(256);
            var publicExponent = publicKey.Skip(256);

            using var provider = new RSACryptoServiceProvider();
            var parms = new RSAParameters() {Modulus = publicKeyModulus.ToArray(), Exponent = publicExponent.ToArray()};
            provider.ImportParameters(parms);

            // Passing false selects PKCS#1 v1.5 padding rather than OAEP. The key and IV are
            // wrapped separately, so the holder of the matching private key can recover both.
            var aesEncryptedKey = provider.Encrypt(currentKey.Key, false);
            package.Key = Convert.ToBase64String(aesEncryptedKey);

            var ivEncrypted = provider.Encrypt(currentKey.IV, false);
            package.Iv = Convert.ToBase64String(ivEncrypted);

            return package;
        }

        /// <summary>
        /// Writes the layout that PayloadDecryptor reads: 58 header bytes plus 8 per tax category,
        /// so two categories give 74 bytes.
        /// </summary>
        private byte[] Create(SignedInvoiceRequest request)
        {
            int length = 58 + (8 * request.TaxCategoriesCount);
            var payload = new byte[length];

            var dateTime = ByteUtil.DtCounterToByteArray(request.DateTimeCounter);
            dateTime.CopyTo(payload, 0);

            // The TIN is right-aligned in 20 ASCII bytes, as is a non-empty buyer ID below.
            var tin = ByteUtil.ToLengthByteArray(request.TaxPayerTin, 20);
            tin.CopyTo(payload, 8);

            if (string.IsNullOrEmpty(request.BuyerTin))
            {
                var buyerIdEmpty = new byte[20];
                buyerIdEmpty.CopyTo(payload, 28);
            }
            else
            {
                var buyerIdUtf8 = ByteUtil.ToLengthByteArray(request.BuyerTin, 20);
                buyerIdUtf8.CopyTo(payload, 28);
            }

            // ToByte throws OverflowException outside 0 to 255, which also bounds the category
            // count and order IDs.
            var invoiceType = new[] { ByteUtil.ToByte(request.InvoiceType) };
            invoiceType.CopyTo(payload, 48);

            var transactionType = new[] { ByteUtil.ToByte(request.TransactionType) };
            transactionType.CopyTo(payload, 49);

            var invoiceAmountUtf8 = ByteUtil.ConvertAmountToUInt64_7_ByteBigEndianArray(request.InvoiceAmount);
            invoiceAmountUtf8.CopyTo(payload, 50);

            var taxCategoriesCount = new[] { ByteUtil.ToByte(request.TaxCategoriesCount) };
            taxCategoriesCount.CopyTo(payload, 57);

            int index = 58;
            foreach (var taxCategory in request.TaxCategories)
            {
                // Each category takes an order ID byte followed by its 7-byte amount.
                var taxOrderId = new[] { ByteUtil.ToByte(taxCategory.OrderId) };
                taxOrderId.CopyTo(payload, index);
                var taxCategoryAmount = ByteUtil.ConvertAmountToUInt64_7_ByteBigEndianArray(taxCategory.Amount);
                taxCategoryAmount.CopyTo(payload, index + 1);
                index += 8;
            }

            return payload;
        }
    }
}
