/*
 * Checks a licence file in the Licenca folder next to the executable. The file is decrypted, then
 * an expiry date is read from characters 42–51 and a nine-character PIB from characters 64–72.
 * Both checks require a date that is today or later and a PIB that matches. NapraviTxtLog writes a
 * line to a text file in the application folder.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Globalization;
using System.ServiceProcess;
using Newtonsoft.Json;
using Kriptovanje;
using Kriptovanje.Crypt;

namespace Fennonia.TELREVAN.Agent
{
   public class ProveraLicence
    {
        /// <summary>
        /// Returns false when the licence file is missing. Otherwise returns true only if the PIB
        /// equals the fixed value and the expiry date has not passed.
        /// </summary>
        public static bool ProveriLicencu()
        {
            string pibFirme="222222222";

            if (pibFirme == null)
            {
               
                    return false;
            }
            string pibFirmeDecryption;
            pibFirmeDecryption = pibFirme.ToString();


            bool datumIstekaStarijiOd = false;
            bool pibTacan = false;

            string pathLicenca = AppDomain.CurrentDomain.BaseDirectory + @"/Licenca/licence.lic";


            if (File.Exists(pathLicenca))
            {
                string textFromFileLicence = File.ReadAllText(pathLicenca);

                string decryptedText = Encryption.Decrypt(textFromFileLicence);

                // The decrypted text must be at least 73 characters long, or Substring throws.
                string datumIstekalicenceString = decryptedText.Substring(42, 10);
                string pibFirmeString = decryptedText.Substring(64, 9);

                // Convert.ToDateTime parses with the current culture, so the stored date must fit
                // that culture's format.
                if (Convert.ToDateTime(datumIstekalicenceString) >= DateTime.Now) datumIstekaStarijiOd = true;
                if (pibFirmeDecryption == pibFirmeString) pibTacan = true;

            }
            else
            {
                return false;
            }


            if (datumIstekaStarijiOd && pibTacan) return true;
            return false;

        }

        // Metoda za preuzimanje datuma isteka licence 
        public static DateTime? VratiDatumIstekalicence(string pibFirme)
        {
            // Poslednjih 9 cifreva predstavlja PIB firme.
            string pibFirmeDecryption ="";

            // Keeps only the last nine characters. For example, a 13-character input gives
            // Substring(4, 9). Shorter or equal input is used whole.
            if (pibFirme.Length > 9)
            {
                int subStringLength = pibFirme.Length - 9;
                pibFirmeDecryption = pibFirme.Substring(subStringLength, 9);
            }
            else
                pibFirmeDecryption = pibFirme;


            bool datumIstekaStarijiOd = false;
            bool pibTacan = false;
            string datumIstekalicenceString = "";
            string pathLicenca = AppDomain.CurrentDomain.BaseDirectory + @"/Licenca/licence.lic";
            if (File.Exists(pathLicenca))
            {
                string textFromFileLicence = File.ReadAllText(pathLicenca);

                string decryptedText = Encryption.Decrypt(textFromFileLicence);

                datumIstekalicenceString = decryptedText.Substring(42, 10);
                string pibFirmeString = decryptedText.Substring(64, 9);

                // A dotted date such as 31.12.2030 becomes 31/12/2030 to match the exact
                // dd/MM/yyyy pattern. Any other layout throws FormatException.
                string datumLicencneString = datumIstekalicenceString.Replace('.', '/');
                DateTime datumLicence = DateTime.ParseExact(datumLicencneString, "dd/MM/yyyy", CultureInfo.InvariantCulture);
                if (datumLicence >= DateTime.Now) datumIstekaStarijiOd = true;
                if (pibFirmeString == pibFirmeDecryption) pibTacan = true;
              

            }
            else
            {
                return null;
            }


            // Any failed check returns null, the same as a missing file.
            if (datumIstekaStarijiOd && pibTacan)
            {
                DateTime datumIsteka = DateTime.ParseExact(datumIstekalicenceString.Replace('.', '/'), "dd/MM/yyyy", CultureInfo.InvariantCulture);
                return datumIsteka;
            }


            return null;

        }



        public void NapraviTxtLog(string text, string nazivFajla, bool datumKreiranja, bool obrisiTekstPreUpisa)
        {
            string datum = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss");

            string fileNameNew =nazivFajla;
           

            // The second argument means append, so true for obrisiTekstPreUpisa overwrites the
            // file.
            StreamWriter sw = new StreamWriter(AppDomain.CurrentDomain.BaseDirectory + fileNameNew, !obrisiTekstPreUpisa);

            if (datumKreiranja) sw.WriteLine(datum + "-" + text);
            else
            {
                // When the file is being cleared and no timestamp is requested, nothing is written
                // and the call only empties the file.
                if (!obrisiTekstPreUpisa) sw.WriteLine(text);
            }

            sw.Close();


        }
    }

}
