/*
 * Returns the smart card certificate's subject with its TIN appended, as plain text.
 */
using Microsoft.AspNetCore.Mvc;
using PribeTo.LPFR.Api.BackgroundTasks;
using PribeTo.LPFR.Api.Contracts;
using PribeTo.LPFR.Api.Poreska;
using PribeTo.SmartCardReader.Interfaces;
using System;

namespace PribeTo.LPFR.Api.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class VratiDetaljeSertifikataController : ControllerBase
    {
        private readonly ICardReaderService _cardReaderService;

        public VratiDetaljeSertifikataController (ICardReaderService cardReaderService)
        {
            _cardReaderService = cardReaderService ?? throw new ArgumentNullException(nameof(cardReaderService));
        }

        [HttpGet]
        public string VratiSertifikatDetaljne()
        {
            var info= _cardReaderService.GetCertDetails();
            // Builds plain text, not JSON: a subject of "CN=A" and a Tin of "100" give
            // "CN=A,TIN=100". The route is api/VratiDetaljeSertifikata, without the v3 segment
            // used by the other controllers.
            return info.Subject + ",TIN=" + info.Tin;
        }

        private class Detalji
        {
            public string Subject { set; get; }
            public string PIB { set; get; }
            public string ZadnjiPotpisan { set; get; }
            public string DatumSlanjaPoreskoj { set; get; }
        }
     
    }
}
