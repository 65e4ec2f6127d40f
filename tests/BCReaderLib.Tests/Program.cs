using System.Threading;

using Xunit.Runner.InProc.SystemConsole;

namespace BCReaderLib.Tests
{
    /// <summary>
    /// Runs the tests as xUnit's generated entry point does. As its runner returns, it queues a
    /// watchdog that starts a timer on the thread pool; Mono aborts when that timer is made while the
    /// runtime shuts down, so the program waits for it to start before it ends.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            int result = ConsoleRunner.Run(args).GetAwaiter().GetResult();
            Thread.Sleep(500);
            return result;
        }
    }
}
