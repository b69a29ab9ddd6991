/*
 * Defines the file layouts a document can take, each with a default display text. It also provides
 * fixed subsets for labels, report definitions and item reports, and a lookup from a file's
 * extension to a layout.
 */
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.NorrorelEnums;

public class BestmixFileLayoutType : NorrorelEnum, IHasTranslateToken
{
    [DefaultTranslation("XML")]
    public static BestmixFileLayoutType XML;

    [DefaultTranslation("PDF")]
    public static BestmixFileLayoutType PDF;

    [DefaultTranslation("TIFF")]
    public static BestmixFileLayoutType TIFF;

    [DefaultTranslation("DOCX")]
    public static BestmixFileLayoutType DOCX;

    [DefaultTranslation("XLSX")]
    public static BestmixFileLayoutType XLSX;

    [DefaultTranslation("TXT")]
    public static BestmixFileLayoutType TXT;

    [DefaultTranslation("SVG")]
    public static BestmixFileLayoutType SVG;

    [DefaultTranslation("BESTMIX® CONNECT")]
    public static BestmixFileLayoutType BestmixConnect;

    public NorrorelTranslateToken TranslateToken { get; set; }

    public static BestmixFileLayoutType? GetByName(string name) => GetByName<BestmixFileLayoutType>(name);

    public static List<BestmixFileLayoutType> GetAll() => GetAll<BestmixFileLayoutType>();

    /// <summary>
    /// Labels accept every layout except TXT and SVG.
    /// </summary>
    public static List<BestmixFileLayoutType> GetLabelLayouts()
    {
        return [XML, PDF, TIFF, DOCX, XLSX, BestmixConnect];
    }

    /// <summary>
    /// Report definitions leave out XML, SVG and BestmixConnect.
    /// </summary>
    public static List<BestmixFileLayoutType> GetReportDefinitionLayouts()
    {
        return [PDF, DOCX, XLSX, TIFF, TXT];
    }

    public static bool HasBestmixConnectFileLayout(string fileLayoutName)
    {
        // Plain string equality, so the match is ordinal and case-sensitive.
        return fileLayoutName == BestmixConnect.Name;
    }

    public static BestmixFileLayoutType GetByFilePath(string filePath)
    {
        // Null, empty or blank paths give null before Path.GetExtension is reached.
        if (string.IsNullOrWhiteSpace(filePath))
        {
            return null;
        }
        // For "out/report.docx" the extension ".docx" becomes "DOCX" and maps to DOCX. A path
        // without an extension yields an empty string and falls to null, and ".tif" matches
        // nothing because only "TIFF" is listed. BestmixConnect is never returned here.
        string extension = Path.GetExtension(filePath)?.TrimStart('.').ToUpperInvariant();
        return extension switch
        {
            "XML" => XML,
            "PDF" => PDF,
            "TIFF" => TIFF,
            "DOCX" => DOCX,
            "XLSX" => XLSX,
            "TXT" => TXT,
            "SVG" => SVG,
            _ => null
        };
    }
    
    public static List<BestmixFileLayoutType> GetItemReportLayouts()
    {
        return [PDF, DOCX, XLSX];
    }
}
