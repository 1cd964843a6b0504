/*
 * Marks one stored audit package as ManuallyDeleted, found by the invoice number given as the only
 * argument, in the Audit.sp LiteDB file next to the executable.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using LiteDB;

namespace PribeTo.LPFR.AuditPackageTool
{
    static class Program
    {
        static void Main(string[] args)
        {
            // Exactly one argument, the invoice number, is required.
            if (args.Length != 1)
                throw new ArgumentException("No valid arguments provided");

            var assemblyFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var auditDataPath = assemblyFolder + "/Audit.sp";

            using (var db = new LiteDatabase(auditDataPath))
            {
                var auditPackageStorage = db.GetCollection<AuditDataStorage>("auditPackages", BsonAutoId.ObjectId);
                // Loads every record into memory; the match is done by List.Find, not by a
                // database query.
                var list = auditPackageStorage.FindAll().ToList();

                // Only the first record with this invoice number is changed.
                var package = list.Find(x => x.AuditData.Result.InvoiceNumber == args[0]);
                if (package == null)
                {
                    Console.WriteLine("Invoice not found.");
                    return;
                }

                package.PackageStatus = PackageStatus.ManuallyDeleted;
                package.StatusChanged = DateTime.Now;
                // Replaces the stored document that has the same Id.
                auditPackageStorage.Update(package);
                Console.WriteLine("Invoice manually deleted.");

                package = list.Find(x => x.AuditData.Result.InvoiceNumber == args[0]);
                Console.WriteLine($"Package status: {package.PackageStatus}");
            }
        }
    }
}
