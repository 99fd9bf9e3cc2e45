/*
 * Enumerations the updater uses for message importance, license state, log write mode and progress
 * report kind, each member with an explicit numeric value.
 */
namespace UpdaterTool
{
    public enum ActivityImportance
    {
        Error = 0,
        Information = 1,
        Warning = 2,
    }

    public enum LicenseStatus
    {
        Trial = 0,
        Licensed = 1,
        Expired = 2,
        None =3,
    }

    public enum LogWriteType
    {
        Append = 0,
        Create = 1,
    }

    public enum ProgressReportType
    {
        Normal = 0,
        Download = 1,
        DownloadNotAvailable = 2,
        NotDownloading = 3,
    }
}
