namespace Concept.Utils
{
    /// <summary>
    /// Represents the mode of IDetailsProvider
    /// </summary>
    public enum DataLoggerMode
    {
        /// <summary>
        /// Represents the mode where there is no details provider
        /// </summary>
        [EnumIntlName("Concept.Utils.DataLoggerMode.Disabled", "Disabled")]
        Disabled,
        /// <summary>
        /// Represents the mode where Details are logged into a file that is appended
        /// </summary>
        [EnumIntlName("Concept.Utils.DataLoggerMode.AppendFile", "Append file")]
        AppendFile,
        /// <summary>
        /// Represents the mode where Details are logged into a file that is rewrite each time
        /// </summary>
        [EnumIntlName("Concept.Utils.DataLoggerMode.RewriteFile", "Rewrite file")]
        RewriteFile,
        /// <summary>
        /// Represents the mode where Details are logged into different files for each day
        /// </summary>
        [EnumIntlName("Concept.Utils.DataLoggerMode.FilePerDay", "File per day")]
        FilePerDay
    }
}
