/*
 * Lists named images as static fields and turns an image's Name into a path. The static settings
 * ImageResourcePack and ImagePath are shared by every instance and must both be set before
 * ToFilePath or ToResourcePath runs, or a NorrorelException is thrown. ToFilePath uses the svg
 * folder and extension by default and the custom folder with png when asked, and ToResourcePath
 * puts the resource pack in front. ReplaceWith changes only the Name, so later path calls follow
 * the replacement's file.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Attributes.EnumFieldAttributes;

// ReSharper disable IdentifierTypo

namespace Norrorel.Framework.NorrorelEnums;

public class NorrorelImage : NorrorelEnum, IHasDisplaySequence
{
    public double? DisplaySequence { get; set; }

    /// <summary>
    /// <code>NorrorelImage.ImageResourcePack = $"pack://application:,,,/{typeof(ReportAssemblyClass).Assembly.GetName().Name};component/";</code>
    /// </summary>
    public static string ImageResourcePack { get; set; }

    /// <summary>
    /// <code>NorrorelImage.ImagePath = "resource/Icons/";</code>
    /// </summary>
    public static string ImagePath { get; set; }

    /// <summary>
    /// Example: ImagePath 'resource/Icons/', Name 'Save' and useCustom false give
    /// 'resource/Icons/svg/Save.svg'; useCustom true gives 'resource/Icons/custom/Save.png'.
    /// </summary>
    public string ToFilePath(bool useCustom = false)
    {
        // ImageResourcePack is checked here even though this method's result does not use it, so
        // plain file paths need both settings too.
        if (string.IsNullOrEmpty(ImageResourcePack))
            throw new NorrorelException(NorrorelExceptionCode.WpfFramework,
                $"{nameof(NorrorelImage)}.{nameof(ImageResourcePack)} needs to be set ! (eg. 'pack://application:,,,/Bestmix.Frontend.Views;Component/')");

        if (string.IsNullOrEmpty(ImagePath))
            throw new NorrorelException(NorrorelExceptionCode.WpfFramework,
                $"{nameof(NorrorelImage)}.{nameof(ImagePath)} needs to be set ! (eg. 'resource/Icons/')");

        var suffix = useCustom ? "custom/" : "svg/";
        return $"{ImagePath}{suffix}{Name}{(useCustom ? ".png" : ".svg")}";
    }

    public void ReplaceWith(NorrorelImage replacement)
    {
        // Only Name is copied; DisplaySequence and IsCustom keep this instance's values.
        Name = replacement.Name;
    }

    /// <summary>
    /// Not read by ToFilePath or ToResourcePath; callers pass the custom flag to those methods
    /// themselves.
    /// </summary>
    public bool IsCustom { get; set; }

    public string ToResourcePath(bool isCustom = false)
    {
        // Joins the two strings with no separator, so ImageResourcePack must end with a slash, as
        // the example value in its summary does.
        return ImageResourcePack + ToFilePath(isCustom);
    }

    /// <summary>
    /// The only image in this class marked with the CustomImage attribute.
    /// </summary>
    [CustomImage]
    public static NorrorelImage LoginBackground;

    public static NorrorelImage NotSet;
    public static NorrorelImage User;
    public static NorrorelImage SecurityRole;
    public static NorrorelImage Folder;
    public static NorrorelImage Language;
    public static NorrorelImage Import;
    public static NorrorelImage SpreadsheetDefinition;
    public static NorrorelImage Export;
    public static NorrorelImage LookupTable;
    public static NorrorelImage None;

    public static NorrorelImage BestmixLogo;

    //---//
    public static NorrorelImage Broken;
    public static NorrorelImage CreateNew;
    public static NorrorelImage Checked;
    public static NorrorelImage Checkmark;
    public static NorrorelImage Circle_Red;
    public static NorrorelImage Circle_Green;
    public static NorrorelImage Circle_Yellow;
    public static NorrorelImage Circle_Orange_md;
    public static NorrorelImage Copy;
    public static NorrorelImage CopyToExisting;
    public static NorrorelImage Close;
    public static NorrorelImage Empty;
    public static NorrorelImage ExitApplication;
    public static NorrorelImage LoginAs;
    public static NorrorelImage LoginAs_White;
    public static NorrorelImage Information;
    public static NorrorelImage Padlock;
    public static NorrorelImage MoveRight;
    public static NorrorelImage MoveRight_Blue;
    public static NorrorelImage MoveRight_Gray;
    public static NorrorelImage MoveRight_White;
    public static NorrorelImage MoveLeft;
    public static NorrorelImage MoveLeft_Blue;
    public static NorrorelImage MoveLeft_Gray;
    public static NorrorelImage MoveDown;
    public static NorrorelImage MoveUp;
    public static NorrorelImage NoPermission;
    public static NorrorelImage NoResults;
    public static NorrorelImage Warning;
    public static NorrorelImage WarningColor;
    public static NorrorelImage PrintPreview;
    public static NorrorelImage ResetData;
    public static NorrorelImage ConnectionSucceeded;
    public static NorrorelImage ConnectionFailed;

    //---//
    public static NorrorelImage Ok;
    public static NorrorelImage Cancel;

    public static NorrorelImage Search;
    public static NorrorelImage Refresh;
    public static NorrorelImage Edit;
    public static NorrorelImage Delete;
    public static NorrorelImage SaveAndClose;
    public static NorrorelImage SaveAndOpen;
    public static NorrorelImage Save;
    public static NorrorelImage SaveAs;

    //---//
    public static NorrorelImage Unchecked;
    public static NorrorelImage General;
    public static NorrorelImage PermissionCreate;
    public static NorrorelImage FullRights;
    public static NorrorelImage View;

    //---//
    public static NorrorelImage Funnel;
    public static NorrorelImage FunnelInvertedWithBackground;
    public static NorrorelImage FunnelInvertedWithBackgroundHover;
    public static NorrorelImage Dots;
    public static NorrorelImage Columns;

    //---//
    public static NorrorelImage Plus;
    public static NorrorelImage PlusGreen;

    //---//
    public static NorrorelImage ReportTableControl;
    public static NorrorelImage SelectFromList;
    public static NorrorelImage Browse;
    public static NorrorelImage DosingParameter;
    public static NorrorelImage AuditTrail;
    public static NorrorelImage IgnoreValue;

    public static NorrorelImage Replace;
    public static NorrorelImage AvailableStatus;
    public static NorrorelImage UnAvailableStatus;

    public static NorrorelImage TileSpan1x1_disabled;
    public static NorrorelImage TileSpan1x2_disabled;
    public static NorrorelImage TileSpan2x1_disabled;
    public static NorrorelImage TileSpan2x2_disabled;

    public static NorrorelImage Tile_1x1;
    public static NorrorelImage Tile_1x2;
    public static NorrorelImage Tile_2x1;
    public static NorrorelImage Tile_2x2;

    public static NorrorelImage HideGeneralItems;
    public static NorrorelImage ShowGeneralItems;
    public static NorrorelImage Sort;
    public static NorrorelImage Inventory32;
    public static NorrorelImage Inventory16;

    #region getters

    public static NorrorelImage GetByName(string name)
    {
        return GetByName<NorrorelImage>(name);
    }

    public static List<NorrorelImage> GetAll()
    {
        return GetAll<NorrorelImage>();
    }
    #endregion

    /// <summary>
    /// Shows the base DisplayValue rather than Name.
    /// </summary>
    public override string ToString()
    {
        return DisplayValue;
    }
}
