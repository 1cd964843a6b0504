/*
 * Runs the dotnet host in one child process, with the given location as its arguments, started and
 * killed on demand.
 */
using System.Diagnostics;

namespace Fennonia.TELREVAN.Agent
{
	public class ApiController
	{
		private Process _process=new Process();

        public ApiController(string location)
        {
			_process.StartInfo.FileName = "dotnet";
			_process.StartInfo.Arguments = location;
        }

		public void Start()
		{
			_process.Start();
		}

		public void Stop()
		{
			_process.Kill();
		}
	}
}
