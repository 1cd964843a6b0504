/*
 * Saves objects to files and reads them back using DataContractSerializer. Saving is skipped when
 * the test flag is set. Both methods catch every exception and write it to the console instead of
 * passing it on, so callers cannot tell a failed save from a successful one, and a failed read
 * comes back as default(T).
 */
using System;
using System.IO;
using System.Runtime.Serialization;

namespace PribeTo.LPFR.Api.Model
{
    public static class ObjectFileManager
    {
        public static void SaveToFile(string filePath, object obj, bool test)
        {
            // With test set to true nothing is written, not even for a non-null object.
            if (test) return;
            try
            {
                if (obj == null) return;

                // The serializer is built for the runtime type of obj, not the declared type, so a
                // derived type is written with its own data contract.
                var serializer = new DataContractSerializer(obj.GetType());
                // FileMode.Create truncates an existing file, so each save fully replaces the
                // file's previous contents.
                using var writer = new FileStream(filePath, FileMode.Create);
                serializer.WriteObject(writer, obj);
                writer.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error saving object to file: " + ex.Message);
            }
        }

        public static T ReadFromFile<T>(string filePath)
        {
            try
            {
                // The type to read is fixed by T, so the file must hold data written for that same
                // contract, or the read or the cast fails.
                var serializer = new DataContractSerializer(typeof(T));
                using var reader = new FileStream(filePath, FileMode.Open);
                var obj = (T)serializer.ReadObject(reader);
                reader.Close();
                return obj;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error reading object from file: " + ex.Message);
                // Any failure ends here, such as a missing file, malformed content or a failed
                // cast, so callers get null for reference types and zero-like values for value
                // types.
                return default;
            }
        }
    }
}
