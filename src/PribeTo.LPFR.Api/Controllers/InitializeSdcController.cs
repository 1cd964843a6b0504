/*
 * Two small api/v3 endpoints, each routed by its controller name without the "Controller" suffix.
 * Attention reports TaxCore reachability as 200 or 503. InitializeSdc reports the initialized flag
 * with a GET, returning 200 when set and 404 when not, and sets it with a POST.
 */
using System;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using PribeTo.LPFR.Api.Contracts;

namespace PribeTo.LPFR.Api.Controllers
{
    [ApiController]
    [Route("api/v3/[controller]")]
    public class AttentionController : ControllerBase
    {
        private readonly ITaxCoreApi _api;

        public AttentionController(ITaxCoreApi api)
        {
            _api = api ?? throw new ArgumentNullException(nameof(api));
        }

        [HttpGet]
        public IActionResult Attention()
        {
            return _api.AttentionService() ? Ok() : StatusCode(StatusCodes.Status503ServiceUnavailable);
        }
    }

    [ApiController]
    [Route("api/v3/[controller]")]
    public class InitializeSdcController : ControllerBase
    {
        private IAppState State { get; }

        public InitializeSdcController(IAppState state)
        {
            State = state ?? throw new ArgumentNullException(nameof(state));
        }

        [HttpGet]
        public IActionResult Initialized()
        {
            return State.SdcInitialized ? Ok() : NotFound();
        }

        [HttpPost]
        public IActionResult Initialize()
        {
            // The POST sets the flag without any check, and no endpoint here clears it.
            State.SdcInitialized = true;
            return Ok();
        }
    }
}
