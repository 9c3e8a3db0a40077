/*
 * Command-line start. It reads the operation number from the first argument and rejects any number
 * for which Executive.FindAlgorithm finds nothing. Otherwise it hands the number, the folder (the
 * second argument, else the current directory) and a new StatusService to Executive.Run, then
 * prints the outcome.
 */
using System;
using Agilent.TMFramework.ComponentModel;
using Agilent.TMFramework.MeasurementLab.Measurements;

namespace Start
{
    /// <summary>
    /// Usage: Start.exe operation-number [working-folder]; the folder (default the current one)
    /// holds csv\ and instrument.ini.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            int operationNumber;
            if (args.Length < 1 || !int.TryParse(args[0], out operationNumber))
            {
                Console.Error.WriteLine("Usage: Start.exe operation-number [working-folder]");
                return 2;
            }
            if (Executive.FindAlgorithm(operationNumber) == null)
            {
                Console.Error.WriteLine("No algorithm has operation number {0}", operationNumber);
                return 1;
            }
            PrimaryOutcome outcome = Executive.Run(operationNumber, args.Length > 1 ? args[1] : Environment.CurrentDirectory, new StatusService());
            Console.WriteLine("Outcome: {0}", outcome);
            // Exit code 0 only says the job ran, whatever its outcome; 1 marks an unknown number,
            // 2 bad usage.
            return 0;
        }
    }
}
