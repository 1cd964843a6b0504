/*
 * Writes text to a file in the application folder, either appending it or truncating the file
 * first. When datumKreiranja is true, the line is prefixed with the current date and time.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Fennonia.TELREVAN.ApiClient;


namespace Fennonia.TELREVAN.Agent
{
    public static class Util
    {
        public static void NapraviTxtLog(string text, string nazivFajla, bool datumKreiranja, bool obrisiTekstPreUpisa)
        {
            string datum = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss");

            StreamWriter sw = new StreamWriter(AppDomain.CurrentDomain.BaseDirectory + nazivFajla, !obrisiTekstPreUpisa);

            if (datumKreiranja) sw.WriteLine(datum + "-" + text);
            else
            {
                if (!obrisiTekstPreUpisa) sw.WriteLine(text);
            }

            sw.Close();


        }



    }
}
