using System;

using BCReaderLib;

namespace BCReaderExample
{
    /// <summary>
    /// Starts the barcode reader service, says which port it opened and stops it when Enter is pressed.
    /// </summary>
    public static class Program
    {
        public static int Main()
        {
            try
            {
                BCReaderService.Instance.Start();
            }
            catch (BCReaderException ex)
            {
                Console.WriteLine("{0}: {1}", ex.Message, ex.InnerException.Message);
                return 1;
            }

            Console.WriteLine("Reading {0} at {1} baud. Press Enter to stop.",
                BCReaderConfigurationService.Instance.BCComPort, BCReaderConfigurationService.Instance.BautRate);
            Console.ReadLine();
            BCReaderService.Instance.Stop();
            return 0;
        }
    }
}
