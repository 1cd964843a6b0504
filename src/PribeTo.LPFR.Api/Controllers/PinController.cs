/*
 * Handles PIN entry and card reset over HTTP, keeping the outcome in shared IAppState flags that
 * the invoice and status endpoints read. Pin passes the raw request body to the card reader's PIN
 * check, sets PinVerified and the stored PIN, and adds or removes the PinNotOk code in
 * State.Errors. ResetSmartCard clears the card-related state, after which invoice requests are
 * refused until that state is set again.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.AspNetCore.Mvc;
using PribeTo.LPFR.Api.Contracts;
using PribeTo.LPFR.Api.Exceptions;
using PribeTo.LPFR.Api.Poreska;
using PribeTo.SmartCardReader.Interfaces;

namespace PribeTo.LPFR.Api.Controllers
{
    [ApiController]
    [Route("api/v3/[controller]")]
    public class PinController : ControllerBase
    {
        private IAppState State { get; }
        private readonly ICardReaderService _service;
        private readonly ILogger _logger;

        public PinController(IAppState state, ICardReaderService service, ILogger logger)
        {
            State = state ?? throw new ArgumentNullException(nameof(state));
            _service = service ?? throw new ArgumentNullException(nameof(service));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// POST api/v3/Pin answers every outcome, exceptions included, with a MsgCodes value as
        /// text rather than an HTTP error status.
        /// </summary>
        [HttpPost]
        public string Pin()
        {
            try
            {
                // The whole body, read as UTF-8 without trimming, is the PIN, so a trailing
                // newline sent by the client becomes part of it. The .Result call blocks the
                // request thread until the read completes.
                using (StreamReader stream = new StreamReader(this.HttpContext.Request.Body, Encoding.UTF8))
                {
                    var pin = stream.ReadToEndAsync().Result;
                    var result = _service.VerifyPin(pin);

                    _logger.Write(Log.Info($"PinController", "VerifyPin",
                        Newtonsoft.Json.JsonConvert.SerializeObject(result)));
                    _logger.Write(Log.Debug($"PinController", "Flags-before", $"Pin verified: " +
                                                                                        $"{State.PinVerified}, SdcInitialized: {State.SdcInitialized}"));

                    // A failed check sets the same flag and error whether or not the SDC is
                    // initialized. Only success sets PinVerified to true, stores the PIN in State
                    // and removes PinNotOk from State.Errors.
                    if (!result.SePinSuccess && !State.SdcInitialized)
                    {
                        State.PinVerified = false;
                        _logger.Write(Log.Debug($"PinController", "Flags-after", $"Pin verified: {State.PinVerified}," +
                                                                                $" SdcInitialized: {State.SdcInitialized}"));
                        if (!State.Errors.Any(x => x.Contains(MsgCodes.PinNotOk)))
                        {
                            State.Errors.Add(MsgCodes.PinNotOk);
                        }
                        return MsgCodes.PinNotOk;
                    }
                    else if (result.SePinSuccess)
                    {
                        State.PinVerified = true;
                        _logger.Write(Log.Debug($"PinController", "Flags-after", $"Pin verified: {State.PinVerified}," +
                                                               $" SdcInitialized: {State.SdcInitialized}"));
                        State.Pin = pin;
                        if (State.Errors.Any(x => x.Contains(MsgCodes.PinNotOk)))
                        {
                            State.Errors.Remove(MsgCodes.PinNotOk);
                        }
                        return MsgCodes.PinOk;
                    }
                    else
                    {
                        State.PinVerified = false;
                        _logger.Write(Log.Debug($"PinController", "Flags-after", $"Pin verified: {State.PinVerified}," +
                                                                $" SdcInitialized: {State.SdcInitialized}"));
                        if (!State.Errors.Any(x => x.Contains(MsgCodes.PinNotOk)))
                        {
                            State.Errors.Add(MsgCodes.PinNotOk);
                        }
                        return MsgCodes.PinNotOk;
                    }
                }
            }
            catch (Exception ex)
            {
                // On an exception, PinVerified and the stored PIN keep their previous values, and
                // only the error code is added.
                _logger.Write(Log.Error($"PinController", "VerifyPin", ex.Message));
                if (!State.Errors.Any(x => x.Contains(MsgCodes.PinNotOk)))
                {
                    State.Errors.Add(MsgCodes.PinNotOk);
                }
                return MsgCodes.PinNotOk;
            }
        }
    }

    [ApiController]
    [Route("api/v3/[controller]")]
    public class ResetSmartCardController : ControllerBase
    {
        private IAppState State { get; }

        public ResetSmartCardController(IAppState state)
        {
            State = state ?? throw new ArgumentNullException(nameof(state));
        }

        /// <summary>
        /// POST api/v3/ResetSmartCard clears the PIN, card and agent flags and drops
        /// CertificateDetails, so the next invoice POST is refused at the agent check. State.Errors
        /// is not touched, so a recorded PinNotOk stays listed.
        /// </summary>
        [HttpPost]
        public void Reset()
        {
            State.PinVerified = false;
            State.Pin = string.Empty;
            State.SmartCardInserted = false;
            State.CertificateDetails = null;
            State.AgentVerifikovao = false;
        }
    }
}
