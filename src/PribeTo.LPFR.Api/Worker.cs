/*
 * A hosted background loop that only waits in one-second steps until the host signals shutdown.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;
using System.Threading;

namespace PribeTo.LPFR.Api
{
    public class Worker : BackgroundService
    {
        public Worker()
        {
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            while (!stoppingToken.IsCancellationRequested)
            {
                // The token also ends a pending delay early by cancelling the task.
                await Task.Delay(1000, stoppingToken);
            }
        }
    }
}
