/*
 * Provides diagnostic endpoints. One looks up the card's certificate in the current user's
 * personal store by common name, and the other returns packages from the audit storage through
 * NotSentPackages.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Mvc;
using PribeTo.LPFR.Api.Contracts;
using PribeTo.LPFR.Api.Poreska;
using X509Certificate2 = System.Security.Cryptography.X509Certificates.X509Certificate2;

namespace PribeTo.LPFR.Api.Controllers
{

    [ApiController]
    [Route("[controller]")]
    public class TestController : ControllerBase
    {
        private IAppState State { get; }
        public IAuditStorage AuditStorage { get; }

        public TestController(IAppState state, IAuditStorage auditStorage)
        {
            State = state ?? throw new ArgumentNullException(nameof(state));
            AuditStorage = auditStorage ?? throw new ArgumentNullException(nameof(auditStorage));
        }

        [HttpGet]
        public IActionResult Get()
        {
            using X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            // OpenExistingOnly throws if the store does not exist instead of creating it.
            store.Open(OpenFlags.OpenExistingOnly);

            // Passing false for validOnly lets expired or untrusted certificates match. Indexing
            // [0] throws when nothing matches, and the using declaration still disposes the store
            // in that case.
            X509Certificate2 cert = store.Certificates.Find(
                X509FindType.FindBySubjectName,
                State.CertificateDetails.CommonName, false)[0];
            store.Close();
            return Ok(cert.Subject);

        }

        /// <summary>
        /// The leading slash puts this action at /racuni/{brojDana}, outside the /Test prefix. A
        /// non-integer segment fails model binding and is answered with 400 under ApiController.
        /// </summary>
        [HttpGet]
        [Route("/racuni/{brojDana}")]
        public IActionResult NeposlatiRacuni(int brojDana)
        {
            var racuni = AuditStorage.NotSentPackages(brojDana);
            return Ok(racuni);

        }
    }
}
