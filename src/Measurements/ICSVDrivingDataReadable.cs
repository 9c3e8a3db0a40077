using Agilent.SAFaultDetectives.TestLib;

namespace Agilent.CalTest.Modules.M9430xSelfTest.Measurements
{
    /// <summary>
    /// Lets a measurement take its setup from the CSV driving file row whose 'Test' column matches
    /// its key.
    /// </summary>
    public interface ICSVDrivingDataReadable
    {
        /// <summary>
        /// Read the data from the CSVDriving file to configuration the measurement
        /// </summary>
        /// <param name="CsvFile">CSV driving file</param>
        /// <param name="key">value of the 'Test' collumn in the driving file for this measurement.</param>
        void ReadFromCSV(CSVDrivingData CsvFile, string key);
    }
}
