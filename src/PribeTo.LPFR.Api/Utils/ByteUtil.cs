/*
 * Converts between .NET values and the fixed-width byte fields used in the fiscal payloads. Money
 * becomes an unsigned count of ten-thousandths after rounding to four decimals, and times become
 * Unix milliseconds. Strings are zero-padded to fixed lengths. Multi-byte numbers are made
 * big-endian by reversing BitConverter output, which is little-endian on common hosts, and
 * From7Bytes reads the 7-byte amount form back. The class also wraps MD5, RSA with PKCS#1 padding,
 * certificate store lookup, an HTTP fetch of the encryption certificate and AES-256 key creation,
 * and it computes a smart-card sum-to-limit ratio on top of From7Bytes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

namespace PribeTo.LPFR.Api.Utils
{
    public static class ByteUtil
    {
        public static byte[] Md5Hash(byte[] data)
        {
            using var md5Hash = MD5.Create();
            return md5Hash.ComputeHash(data);
        }
        
        /// <summary>
        /// Keeps only the low 7 bytes of the big-endian 8-byte value. For example, 12.34565 rounds
        /// to 12.3457, which is 123457 ten-thousandths and is stored as 00 00 00 00 01 E2 41.
        /// </summary>
        public static byte[] ConvertAmountToUInt64_7_ByteBigEndianArray(decimal amount)
        {
            var reversed = BitConverter.GetBytes((ulong)(HalfRoundUp4(amount) * 10000)).Reverse();
            var seven = reversed.Skip(1).Take(7);
            return seven.ToArray();
        }

        public static byte[] ConvertAmountBigEndian(decimal amount)
        {
            var original = BitConverter.GetBytes((ulong) (HalfRoundUp4(amount) * 10000));
            return original.Reverse().ToArray();
        }

        public static byte[] ConvertAmountLitleEndian(decimal amount)
        {
            var original = BitConverter.GetBytes((ulong) (HalfRoundUp4(amount) * 10000));
            return original.ToArray();
        }

        /// <summary>
        /// Inverse of the 7-byte form: the bytes go to indexes 1 to 7 behind a zero high byte and
        /// are then reversed for BitConverter. Input longer than 7 bytes makes CopyTo throw.
        /// </summary>
        public static ulong From7Bytes(byte[] value)
        {
            byte[] b = new byte[8];
            value.CopyTo(b, 1);
          
            return BitConverter.ToUInt64(b.Reverse().ToArray());
        }
        
        /// <summary>
        /// Midpoints go away from zero, so 0.00005 becomes 0.0001 and -0.00005 becomes -0.0001.
        /// </summary>
        private static decimal HalfRoundUp4(decimal value)
        {
            return Math.Round(value, 4, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// The fields are copied into a UTC-kind value, so the wall-clock reading counts as UTC
        /// whatever the input's Kind, and sub-millisecond ticks are dropped. For example,
        /// 1970-01-01 00:00:01.000 gives 1000.
        /// </summary>
        public static ulong ToLong(DateTime dtNow)
        {
            var fix = new DateTime(
                dtNow.Year,
                dtNow.Month,
                dtNow.Day,
                dtNow.Hour,
                dtNow.Minute,
                dtNow.Second,
                dtNow.Millisecond, 
                DateTimeKind.Utc);

            return (ulong)new DateTimeOffset (fix).ToUnixTimeMilliseconds ();
        }

        /// <summary>
        /// Gives the counter as 8 big-endian bytes, the layout at the start of the signed payload
        /// and inside the verification data.
        /// </summary>
        public static byte[] DtCounterToByteArray(ulong counter)
        {
            return BitConverter.GetBytes(counter).Reverse().ToArray();
        }

        /// <summary>
        /// Right-aligns ASCII text in a zero-filled array, so "AB" with length 4 gives 00 00 41 42.
        /// Text longer than totalLength makes the offset negative, and CopyTo throws.
        /// </summary>
        public static byte[] ToLengthByteArray(string input, int totalLength)
        {
            var result = new byte[totalLength];
            var inputBytes = Encoding.ASCII.GetBytes(input);
            inputBytes.CopyTo(result, totalLength - input.Length);
           
            return result;
        }

        /// <summary>
        /// Left-aligns the UTF-8 bytes and zero-fills the rest. More encoded bytes than totalLength
        /// make CopyTo throw.
        /// </summary>
        public static byte[] StringToByteUTFLenght(string input, int totalLength)
        {
            var result = new byte[totalLength];
            var inputBytes = Encoding.UTF8.GetBytes(input);
            inputBytes.CopyTo(result, 0);

            return result;
        }

        /// <summary>
        /// Undoes ToLengthByteArray by keeping the last inputLength characters.
        /// </summary>
        public static string FromByteArrayToInput(byte[] convertedData, int inputLength)
        {
            return Encoding.ASCII.GetString(convertedData).Substring(convertedData.Length- inputLength);
        }

        public static byte ToByte(int paymentType)
        {
            return Convert.ToByte(paymentType);
        }

        public static string ImageToBase64(Image image)
        {
            ImageConverter converter = new ImageConverter();
            var byteArray = (byte[]) converter.ConvertTo(image, typeof(byte[]));
            if (byteArray != null)
            {
                var base64String = Convert.ToBase64String(byteArray);
                return base64String;
            }

            return string.Empty;
        }

        public static byte[] RsaEncrypt(byte[] data, X509Certificate2 cert)
        {
            var publicKey = cert.GetRSAPublicKey(); //Obtain public key
            byte[]? encryptedData = publicKey?.Encrypt(data, RSAEncryptionPadding.Pkcs1); //Encrypt from byte array to encrypted byte array. Second parameter specifies to use the PKCS#1 padding scheme (different encrypted versions of same data).
            return encryptedData;
        }
        public static byte[] RsaDecrypt(byte[] data, X509Certificate2 cert)
        {
            var privateKey = cert.GetRSAPrivateKey(); //Obtain private key
            byte[]? decryptedData = privateKey?.Decrypt(data, RSAEncryptionPadding.Pkcs1); //Decrypt from encrypted byte array to byte array using the PKCS#1 padding scheme.
            return decryptedData;
        }
        
        /// <summary>
        /// Quotes become spaces and are trimmed before a subject-name search of the current user's
        /// personal store. Invalid certificates are included because validOnly is false. Any
        /// failure, including no match (indexing the empty result throws), is rethrown as
        /// ArgumentException. The store is closed in every case.
        /// </summary>
        public static X509Certificate2 GetClientCertificate(string commonName)
        {
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            string commonNameSan = string.Empty;

            try
            {
                commonNameSan = commonName.Replace('"',' ');
                commonNameSan = commonNameSan.Trim();
                store.Open(OpenFlags.OpenExistingOnly);
                return  store.Certificates.Find(X509FindType.FindBySubjectName, commonNameSan, false)[0];
            }
            catch (Exception ex)
            {
                throw new ArgumentException("Certificate with name " + commonName 
                                            + " not loaded from local storage. - " + commonNameSan, ex);
            }
            finally
            {
                store.Close();
            }
        }

        /// <summary>
        /// baseUrl is joined to the path by plain concatenation, so it needs its trailing slash. A
        /// non-OK status or any exception, including the WebException raised for error statuses,
        /// yields an empty string.
        /// </summary>
        public static async Task<string> EncryptionCertificate(string baseUrl)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest) WebRequest.Create(baseUrl + "api/v3/encryption-certificate");
                request.Method = "GET";
                using var response = await request.GetResponseAsync();
                HttpWebResponse res = (HttpWebResponse) response;
                if (res.StatusCode != HttpStatusCode.OK)
                {
                    return string.Empty;
                }

                using var streamReader = new StreamReader(res.GetResponseStream() ?? throw new InvalidOperationException());
                var result = await streamReader.ReadToEndAsync();
                return result!;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns an Aes with a fresh random 32-byte key and IV for CBC with PKCS7 padding. The
        /// caller owns it and disposes it.
        /// </summary>
        public static Aes GenerateAes256Key()
        {

            var data = new byte[32];
            using (var generator = new RNGCryptoServiceProvider())
            {
                generator.GetBytes(data);
            }

            var aes = Aes.Create();
            aes.KeySize = 256;
            aes.Padding = PaddingMode.PKCS7;
            aes.Mode = CipherMode.CBC;
            aes.BlockSize = 128;
            aes.Key = data;
            aes.GenerateIV();

            return aes;
        }

        /// <summary>
        /// The first 7 bytes hold the sum and the rest hold the limit, which must be at most 7
        /// bytes. The result is a percentage: sum 50 and limit 200 give 25. A zero limit throws
        /// DivideByZeroException.
        /// </summary>
        public static decimal SumToLimitRatio(PribeTo.SmartCardReader.Interfaces.ICardReaderService readerService, out ulong sum, out ulong limit)
        {
            var amountResult = readerService.GetAmountStatus();
            if (amountResult == null)
            {
                throw new InvalidOperationException("Amount status not successfully retrieved from smart card.");
            }
            sum = ByteUtil.From7Bytes(amountResult.Take(7).ToArray());
            limit = ByteUtil.From7Bytes(amountResult.Skip(7).ToArray());
            return 100 * (decimal) sum / limit;
        }
    }
}
