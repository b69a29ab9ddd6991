/*
 * Returns the one value, out of a set given per analysis basis, that matches an analysis base
 * name. There are three families: nullable doubles, strings and bools. In the first two, shorter
 * overloads forward to the seven-argument form with null for the trailing bases. The name is
 * compared by exact ordinal string equality against the Name of six
 * BestmixFormulaNutrientValueType entries, checked in a fixed order. A name matching none of them
 * throws a NorrorelException with the Enums code.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Domain.Helpers
{
    public static class ReportOptionHelper
    {
        /// <summary>
        /// Reference nutrient, volume and ingoing are passed as null, so asking for OnRef, OnVolume
        /// or Ingoing through this overload returns null instead of throwing.
        /// </summary>
        internal static double? GetReportOptionValue(string analysisBaseName, double? reportAbsoluteUnformatted, double? reportOnProductUnformatted, double? reportOnDryMatterUnformatted)
        {
            return GetReportOptionValue(analysisBaseName, reportAbsoluteUnformatted, reportOnProductUnformatted, reportOnDryMatterUnformatted, null, null, null);
        }

        /// <summary>
        /// Adds the reference-nutrient value; OnVolume and Ingoing still resolve to null.
        /// </summary>
        internal static double? GetReportOptionValue(string analysisBaseName, double? reportAbsoluteUnformatted, double? reportOnProductUnformatted, double? reportOnDryMatterUnformatted, double? reportOnReferenceNutrientUnformatted)
        {
            return GetReportOptionValue(analysisBaseName, reportAbsoluteUnformatted, reportOnProductUnformatted, reportOnDryMatterUnformatted, reportOnReferenceNutrientUnformatted, null, null);
        }
        /// <summary>
        /// Only Ingoing resolves to null through this overload.
        /// </summary>
        internal static double? GetReportOptionValue(string analysisBaseName, double? reportAbsoluteUnformatted, double? reportOnProductUnformatted, double? reportOnDryMatterUnformatted, double? reportOnReferenceNutrientUnformatted, double? reportOnVolumeUnformatted)
        {
            return GetReportOptionValue(analysisBaseName, reportAbsoluteUnformatted, reportOnProductUnformatted, reportOnDryMatterUnformatted, reportOnReferenceNutrientUnformatted, reportOnVolumeUnformatted, null);
        }

        /// <summary>
        /// The argument for the first matching name is returned unchecked, so a null value for the
        /// chosen basis comes back as null; for example, a name equal to OnDM.Name returns
        /// reportOnDryMatterUnformatted.
        /// </summary>
        internal static double? GetReportOptionValue(string analysisBaseName, double? reportAbsoluteUnformatted, double? reportOnProductUnformatted, double? reportOnDryMatterUnformatted, double? reportOnReferenceNutrientUnformatted, double? reportOnVolumeUnformatted, double? reportIngoingOnProductUnformatted)
        {
            if (analysisBaseName == BestmixFormulaNutrientValueType.Absolute.Name)
            {
                return reportAbsoluteUnformatted;
            }

            if (analysisBaseName == BestmixFormulaNutrientValueType.OnProduct.Name)
            {
                return reportOnProductUnformatted;
            }

            if (analysisBaseName == BestmixFormulaNutrientValueType.OnDM.Name)
            {
                return reportOnDryMatterUnformatted;
            }

            if (analysisBaseName == BestmixFormulaNutrientValueType.OnRef.Name)
            {
                return reportOnReferenceNutrientUnformatted;
            }

            if (analysisBaseName == BestmixFormulaNutrientValueType.OnVolume.Name)
            {
                return reportOnVolumeUnformatted;
            }

            if (analysisBaseName == BestmixFormulaNutrientValueType.Ingoing.Name)
            {
                return reportIngoingOnProductUnformatted;
            }

            // Any name outside the six, including one differing only in case or whitespace, ends
            // here.
            throw new NorrorelException(NorrorelExceptionCode.Enums, "Analysis type is not implementented yet");
        }

        /// <summary>
        /// The string family mirrors the double family, with the same null defaults for bases not
        /// passed.
        /// </summary>
        internal static string GetReportOptionValue(string analysisBaseName, string reportAbsoluteFormatted, string reportOnProductFormatted, string reportOnDryMatterFormatted)
        {
            return GetReportOptionValue(analysisBaseName, reportAbsoluteFormatted, reportOnProductFormatted, reportOnDryMatterFormatted, null, null, null);
        }

        internal static string GetReportOptionValue(string analysisBaseName, string reportAbsoluteFormatted, string reportOnProductFormatted, string reportOnDryMatterFormatted, string reportOnReferenceNutrientFormatted)
        {
            return GetReportOptionValue(analysisBaseName, reportAbsoluteFormatted, reportOnProductFormatted, reportOnDryMatterFormatted, reportOnReferenceNutrientFormatted, null, null);
        }
        internal static string GetReportOptionValue(string analysisBaseName, string reportAbsoluteFormatted, string reportOnProductFormatted, string reportOnDryMatterFormatted, string reportOnReferenceNutrientFormatted, string reportOnVolumeFormatted)
        {
            return GetReportOptionValue(analysisBaseName, reportAbsoluteFormatted, reportOnProductFormatted, reportOnDryMatterFormatted, reportOnReferenceNutrientFormatted, reportOnVolumeFormatted, null);
        }

        /// <summary>
        /// Same check order and matching rules as the double version; only the value type differs.
        /// </summary>
        internal static string GetReportOptionValue(string analysisBaseName, string reportAbsoluteFormatted, string reportOnProductFormatted, string reportOnDryMatterFormatted, string reportOnReferenceNutrientFormatted, string reportOnVolumeFormatted, string reportIngoingOnProductFormatted)
        {
            if (analysisBaseName == BestmixFormulaNutrientValueType.Absolute.Name)
            {
                return reportAbsoluteFormatted;
            }

            if (analysisBaseName == BestmixFormulaNutrientValueType.OnProduct.Name)
            {
                return reportOnProductFormatted;
            }

            if (analysisBaseName == BestmixFormulaNutrientValueType.OnDM.Name)
            {
                return reportOnDryMatterFormatted;
            }

            if (analysisBaseName == BestmixFormulaNutrientValueType.OnRef.Name)
            {
                return reportOnReferenceNutrientFormatted;
            }

            if (analysisBaseName == BestmixFormulaNutrientValueType.OnVolume.Name)
            {
                return reportOnVolumeFormatted;
            }

            if (analysisBaseName == BestmixFormulaNutrientValueType.Ingoing.Name)
            {
                return reportIngoingOnProductFormatted;
            }

            throw new NorrorelException(NorrorelExceptionCode.Enums, "Analysis type is not implementented yet");
        }

        /// <summary>
        /// The bool form has no shorter overloads, so every flag must be supplied; a bool cannot
        /// default to null as the other families do.
        /// </summary>
        internal static bool GetReportOptionValue(string analysisBaseName, bool reportAbsolute, bool reportOnProduct, bool reportOnDryMatter, bool reportOnReferenceNutrient, bool reportOnVolume, bool reportIngoingOnProduct)
        {
            if (analysisBaseName == BestmixFormulaNutrientValueType.Absolute.Name)
            {
                return reportAbsolute;
            }

            if (analysisBaseName == BestmixFormulaNutrientValueType.OnProduct.Name)
            {
                return reportOnProduct;
            }

            if (analysisBaseName == BestmixFormulaNutrientValueType.OnDM.Name)
            {
                return reportOnDryMatter;
            }

            if (analysisBaseName == BestmixFormulaNutrientValueType.OnRef.Name)
            {
                return reportOnReferenceNutrient;
            }

            if (analysisBaseName == BestmixFormulaNutrientValueType.OnVolume.Name)
            {
                return reportOnVolume;
            }

            if (analysisBaseName == BestmixFormulaNutrientValueType.Ingoing.Name)
            {
                return reportIngoingOnProduct;
            }

            // Unknown names throw here too, not false, so callers cannot use false to detect an
            // unsupported basis.
            throw new NorrorelException(NorrorelExceptionCode.Enums, "Analysis type is not implementented yet");
        }
    }
}
