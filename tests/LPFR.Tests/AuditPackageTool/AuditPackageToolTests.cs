/*
 * Runs the audit package tool in-process against a freshly created Audit.sp database beside the
 * tool's assembly, then checks both what the tool prints and what it writes back. Run captures the
 * console output around a reflective call to the tool's entry point. Packages opens the collection
 * that the tests seed and read back, so the statuses the tool sets show up there.
 */
using System;
using System.IO;
using System.Reflection;
using LiteDB;
using PribeTo.LPFR.AuditPackageTool;
using PribeTo.LPFR.FiscalDomain.Audit;
using PribeTo.LPFR.FiscalDomain.Invoice;
using Xunit;
using PackageStatus = PribeTo.LPFR.AuditPackageTool.PackageStatus;
using AuditDataStorage = PribeTo.LPFR.AuditPackageTool.AuditDataStorage;

namespace PribeTo.LPFR.Tests.AuditPackageTool
{
    public class AuditPackageToolTests
    {
        private static readonly Assembly Tool = typeof(AuditDataStorage).Assembly;
        private static readonly string AuditSp = Path.GetDirectoryName(Tool.Location) + "/Audit.sp";

        private static string Run(params string[] args)
        {
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                // The argument array is wrapped in an object array because Invoke spreads its
                // array over the method's parameters, and Main takes a single string array.
                Tool.EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                // Restored in finally so that a run that throws, as in WithoutAnArgument_Throws,
                // does not leave later output captured.
                Console.SetOut(console);
            }
            return output.ToString();
        }

        private static ILiteCollection<AuditDataStorage> Packages(LiteDatabase db) =>
            db.GetCollection<AuditDataStorage>("auditPackages", BsonAutoId.ObjectId);

        [Fact]
        public void MarksThePackageOfTheInvoiceManuallyDeleted()
        {
            // Deleting the file first leaves only the two packages inserted below. The using block
            // closes the database before the tool runs.
            File.Delete(AuditSp);
            using (var db = new LiteDatabase(AuditSp))
            {
                foreach (var number in new[] { "AAAA1111-AAAA1111-1", "AAAA1111-AAAA1111-2" })
                    Packages(db).Insert(new AuditDataStorage
                    {
                        AuditData = new AuditData { Result = new InvoiceResponse { InvoiceNumber = number } },
                        Created = DateTime.Now
                    });
            }

            var output = Run("AAAA1111-AAAA1111-2");

            Assert.Contains("Invoice manually deleted.", output);
            using (var db = new LiteDatabase(AuditSp))
            {
                var packages = Packages(db).FindAll();
                // The untouched package reads back as Created, and only the package with the
                // matching number becomes ManuallyDeleted, in insertion order.
                Assert.Equal(new[] { PackageStatus.Created, PackageStatus.ManuallyDeleted },
                    System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(packages, p => p.PackageStatus)));
            }
            Assert.Equal("Invoice not found." + Environment.NewLine, Run("AAAA1111-AAAA1111-3"));
        }

        [Fact]
        public void WithoutAnArgument_Throws()
        {
            // Invoke wraps any exception the entry point throws, so the ArgumentException is found
            // as the inner exception.
            var e = Assert.Throws<TargetInvocationException>(() => Run());
            Assert.IsType<ArgumentException>(e.InnerException);
        }
    }
}
