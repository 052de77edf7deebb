using System;
using System.IO;
using System.Linq;

namespace BlindSolveSync
{
    /// <summary>
    /// This class creates a singleton logger object used for writing to the same log file thoughout the application
    /// </summary>
    public sealed class Logger
    {
        private static readonly Lazy<Logger> lazy = new Lazy<Logger>(() => new Logger());
        /// <summary>
        /// The path is fixed when the class loads, so a later change of working directory still
        /// writes to the original folder.
        /// </summary>
        private static readonly string FILE_PATH = Path.Combine(Directory.GetCurrentDirectory(), "BlindSolveSyncLog.txt");

        public static Logger GetLogger()
        {
            return lazy.Value;
        }

        public void WriteLine(String line)
        {
            try
            {
                String timeStamp = GetTimestamp(DateTime.Now);
                File.AppendAllLines(FILE_PATH, new[] { timeStamp + " : " + line });
            }
            catch (Exception)
            {
                //last try
                try
                {
                    // Fallback path relative to the current directory, written without a
                    // timestamp; any failure here is ignored.
                    File.AppendAllLines("BlindSolveSyncLog.txt", new[] { line });
                }
                catch
                {
                }
            }
            
        }

        /// <summary>
        /// Appends the text as given, without timestamp or newline, with the same fallback as WriteLine.
        /// </summary>
        public void Write(String text)
        {
            try
            {
                File.AppendAllText(FILE_PATH, text);
            }
            catch (Exception)
            {
                try
                {
                    File.AppendAllText("BlindSolveSyncLog.txt", text);
                }
                catch
                {
                }
            }
        }

        public String GetTimestamp(DateTime value)
        {
            // The day comes before the month, and the last field holds ten-thousandths of a
            // second.
            return value.ToString("dd/MM/yyyy HH:mm:ss:ffff");
        }

    }
}
