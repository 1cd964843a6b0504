namespace Fennonia.TELREVAN.Agent
{
    using System;
    using System.IO;

    /// <summary>Učitava konfiguraciju iz config.ini u ovom folderu; ukoliko ne postoji, vraća null.</summary>
    public static class UcitavanjeConfiga
    {
        /// <summary>Dohvata bazni URI za API čitajući config.ini iz baznog direktorijuma aplikacije.</summary>
        /// <returns>
        ///     The <see cref="string" />, ili null ukoliko config.ini ne postoji.
        /// </returns>
        public static string VratiBaseUriApija()
        {
            // Resolved against the application base directory, not the current working directory.
            string filePath = AppDomain.CurrentDomain.BaseDirectory + "config.ini";
            if (File.Exists(filePath))
            {
                // The whole file text is returned as the URI untrimmed, so a trailing newline or
                // spaces stay in the value.
                string sadrzaj = File.ReadAllText(filePath);
                return sadrzaj;
            }
            return null;
        }
    }
}
