/*
 * Lists the kinds of formula project, a plain batch plus four multiblend variants, and decides
 * which ones a user may create. GetAllByPermissions builds that list from the permission set's
 * features and the application settings, while the Is...Type helpers classify a project by its
 * type name string. The helpers overlap: MultiblendProjectBatch counts as both batch and
 * multi-site, and MultiblendProjectMultiSite counts as both multi-site and site-specific.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Security;
using Bestmix.Domain.Helpers;

// ReSharper disable once CheckNamespace
namespace Bestmix.Domain.NorrorelEnums;

public class BestmixFormulaProjectSpecificType : NorrorelEnum, IHasTranslateToken
{
    [DefaultTranslation("Batch")]
    public static BestmixFormulaProjectSpecificType BatchProject;
    [DefaultTranslation("Multiblend - batch")]
    public static BestmixFormulaProjectSpecificType MultiblendProjectBatch;
    [DefaultTranslation("Multiblend - single site")]
    public static BestmixFormulaProjectSpecificType MultiblendProjectSingleSite;
    [DefaultTranslation("Multiblend - multiple sites")]
    public static BestmixFormulaProjectSpecificType MultiblendProjectMultiSite;
    [DefaultTranslation("Multiblend - multiple dimensions")]
    public static BestmixFormulaProjectSpecificType MultiblendProjectMultiDimension;

    public NorrorelTranslateToken TranslateToken { get; set; }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static BestmixFormulaProjectSpecificType GetByName(string name)
    {
        return GetByName<BestmixFormulaProjectSpecificType>(name);
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static List<BestmixFormulaProjectSpecificType> GetAll()
    {
        return GetAll<BestmixFormulaProjectSpecificType>();
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static List<BestmixFormulaProjectSpecificType> GetAllByPermissions(PermissionSet permissions, ApplicationSettings applicationSettings)
    {
        // Both batch kinds are always offered, and the list then grows in field order for each
        // feature present.
        var filteredProjectTypes = new List<BestmixFormulaProjectSpecificType> { BatchProject, MultiblendProjectBatch };

        // The feature checks are independent, so Gold without Silver still adds the multi-site
        // type but not the single-site one.
        if (permissions.HasFeature(BestmixFeature.MultiblendSilver))
            filteredProjectTypes.Add(MultiblendProjectSingleSite);
        if (permissions.HasFeature(BestmixFeature.MultiblendGold))
            filteredProjectTypes.Add(MultiblendProjectMultiSite);
        // Multi-dimension needs all three conditions: the Platinum feature, the Dimension feature,
        // and UseDimensions switched on in the settings. If any one is missing, the type is left
        // out.
        if (permissions.HasFeature(BestmixFeature.MultiblendPlatinum) && permissions.HasFeature(BestmixFeature.Dimension) && applicationSettings.UseDimensions)
            filteredProjectTypes.Add(MultiblendProjectMultiDimension);

        return filteredProjectTypes;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static bool IsBatchProjectType(string bestmixFormulaProjectSpecificTypeName)
    {
        // Exact string comparison with the field names, so an unknown name gives false.
        return bestmixFormulaProjectSpecificTypeName == BatchProject.Name
               || bestmixFormulaProjectSpecificTypeName == MultiblendProjectBatch.Name;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static bool IsSingleSiteType(string bestmixFormulaProjectSpecificTypeName)
    {
        return bestmixFormulaProjectSpecificTypeName == MultiblendProjectSingleSite.Name;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static bool IsMultiSiteType(string bestmixFormulaProjectSpecificTypeName)
    {
        // MultiblendProjectBatch is included here as well as in IsBatchProjectType, so a caller
        // testing both gets true twice. MultiblendProjectSingleSite is the only multiblend type
        // excluded.
        return bestmixFormulaProjectSpecificTypeName == MultiblendProjectBatch.Name
               || bestmixFormulaProjectSpecificTypeName == MultiblendProjectMultiSite.Name
               || bestmixFormulaProjectSpecificTypeName == MultiblendProjectMultiDimension.Name;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static bool IsMultiDimensionType(string bestmixFormulaProjectSpecificTypeName)
    {
        return bestmixFormulaProjectSpecificTypeName == MultiblendProjectMultiDimension.Name;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static bool IsSiteSpecificType(string bestmixFormulaProjectSpecificTypeName)
    {
        // Unlike IsMultiSiteType, this excludes both MultiblendProjectBatch and
        // MultiblendProjectMultiDimension.
        return bestmixFormulaProjectSpecificTypeName == MultiblendProjectSingleSite.Name
               || bestmixFormulaProjectSpecificTypeName == MultiblendProjectMultiSite.Name;
    }
}
