/*
 * Parses one "pid-STATUS" line from the shared file into a process id and a status.
 */
namespace Installer.AdminWaitManagement
{
    public class StartEndLog
    {
        public int Id { get; set; }
        public StartEndStatus StartEndStatus { get; set; }

        public StartEndLog(string logLine)
        {
            var split = logLine.Split('-');
            // int.Parse throws FormatException on a non-numeric id.
            Id = int.Parse(split[0]);

            var startEndString = split[1];
            
            // Any other text leaves the default, Start, because Start is value 0.
            if (startEndString == "START") StartEndStatus = StartEndStatus.Start;
            if (startEndString == "END") StartEndStatus = StartEndStatus.End;
        }

        public override string ToString()
        {
            return $"{Id} - {StartEndStatus}";
        }
    }
}
