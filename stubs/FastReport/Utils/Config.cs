// Stand-in for FastReport (the FastReport .NET report engine). Replaces FastReport.Utils.Config:
// process-wide report settings.
namespace FastReport.Utils
{
    public static class Config
    {
        public static ReportSettings ReportSettings { get; } = new ReportSettings();
    }

    public class ReportSettings
    {
        /// <summary>
        /// The stand-in shows no progress window either way.
        /// </summary>
        public bool ShowProgress { get; set; } = true;
    }
}
