namespace Bestmix.ImportExport.Domain.Transformations.Helpers
{
    /// <summary>
    /// Record markers and fixed field values of the XF1 recipe file; ImportRecipeXF1Transformation
    /// reads the same layout (records found by their two-letter prefix, sections ended by ES).
    /// </summary>
    public static class ImportExportConstants
    {
        public const string FormatOS = "OS";
        public const string FormatSI = "SI";
        public const string FormatSN = "SN";
        public const string FormatES = "ES";

        /// <summary>
        /// The one-character field after the description, which the import skips.
        /// </summary>
        public const string FormatOSConstant = " ";
        public const string OsNumberConstant = " ";
        public const string OsDefaultNumber = "0";

        /// <summary>
        /// Written for an unset limit; the import reads a zero limit as unset.
        /// </summary>
        public const string MinMaxDefaultNumber = "0.0000";
        public const string OsDefaultMinMax = "0.0000";

        public const string NumberWeightOutputFormat = "####0.00";
        public const string ValueFormat4Decimal = "####0.0000";
        public const string DecimalSeperatorDot = ".";

        /// <summary>
        /// The creation date as the import parses it.
        /// </summary>
        public const string DateTimeFormat = "yyyyMMdd";

        /// <summary>
        /// The language used when the export data names none, as the import does.
        /// </summary>
        public const string LowestLanguageCode = "EN";
    }
}
