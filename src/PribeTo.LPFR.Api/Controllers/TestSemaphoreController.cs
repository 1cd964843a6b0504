/*
 * Simulates a fiscalisation, using the same stop, work and restart bracket around the recurring
 * audit task as the invoice POST, with the work replaced by a four-second sleep.
 */
using Microsoft.AspNetCore.Mvc;
using PribeTo.LPFR.Api.BackgroundTasks;
using PribeTo.LPFR.Api.Contracts;
using PribeTo.LPFR.Api.Poreska;
using System;
using ILogger = PribeTo.LPFR.Api.Contracts.ILogger;

namespace PribeTo.LPFR.Api.Controllers
{
    [ApiController]
    [Route("[controller]")]
    public class TestSemaphoreController : ControllerBase
    {
        private readonly AuditService _auditService;
        private readonly ILogger _logger;

        public TestSemaphoreController(AuditService auditService, ILogger logger)
        {
            _auditService = auditService;
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Served at POST TestSemaphore/testsemaphore.
        /// </summary>
        [HttpPost("testsemaphore")]
        public IActionResult FakeFiscaliseMethod()
        {
            _logger.Write(Log.Info($"$$$$Stopping audit process.", "", ""));
            _auditService.StopRecurringTask();
            _logger.Write(Log.Info($"Fake fiscalise executing.", "", ""));
            // Thread.Sleep blocks the request thread for 4000 ms, which gives a window to observe
            // how the audit task behaves while it is stopped.
            System.Threading.Thread.Sleep(4000);
            _logger.Write(Log.Info($"Fake fiscalise executing finished.", "", ""));
            _logger.Write(Log.Info($"$$$$Starting audit process.", "", ""));
            _auditService.StartRecurringTask();
            return Ok("User method completed.");
        }
    }
}
