/*
 * Provides the standard overview grid columns as extension methods on NorrorelGridContext<T>, so a
 * builder can add a common field in one call. Each method hands a caption token and a property
 * path, as a string, to AddFieldLabel, AddFieldDate or AddFieldCheckBox, then chains options such
 * as visibility, name or alignment onto the result. The compiler does not check these paths, so a
 * renamed overview property must be renamed here too.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Overview.Builders;

public static class NorrorelGridContextExtensions
{
    public static void AddDefaultModifiedOnField<T>(this NorrorelGridContext<T> context)
    {
        context.AddFieldDate(NorrorelTranslateToken.Field_ModifiedOn, "ModifiedOnLocalTime");
    }

    /// <summary>
    /// Returns the field so a caller can chain more options. Most sibling methods return void and
    /// give no such handle.
    /// </summary>
    public static NorrorelGridField AddDefaultModifiedByField<T>(this NorrorelGridContext<T> context)
    {
        return context.AddFieldLabel(NorrorelTranslateToken.Field_ModifiedBy, "ModifiedByUserName");
    }
        
    public static void AddDefaultCreatedOnField<T>(this NorrorelGridContext<T> context)
    {
        // WithIsVisible(false) adds the column hidden rather than leaving it out. The created-by,
        // status and extended description fields are handled the same way.
        context.AddFieldDate(NorrorelTranslateToken.Field_CreatedOn, "CreatedOnLocalTime").WithIsVisible(false);
    }

    public static NorrorelGridField AddDefaultCreatedByField<T>(this NorrorelGridContext<T> context)
    {
        return context.AddFieldLabel(NorrorelTranslateToken.Field_CreatedBy, "CreatedByUserName").WithIsVisible(false);
    }
    
    public static void AddDefaultReportCustomerField<T>(this NorrorelGridContext<T> context)
    {
        context.AddFieldLabel(BestmixToken.Field_ReportCustomer, "ReportCustomerDescriptionOrNoDescription");
    }
    
    public static void AddDefaultAnimalTypeField<T>(this NorrorelGridContext<T> context)
    {
        context.AddFieldLabel(BestmixToken.Field_AnimalType, "AnimalTypeDescriptionOrNoDescription");
    }
    
    public static void AddDefaultRecipeField<T>(this NorrorelGridContext<T> context)
    {
        context.AddFieldLabel(BestmixToken.Field_Recipe, "RecipeDisplayValue");
    }
    
    public static void AddDefaultLivestockStageField<T>(this NorrorelGridContext<T> context)
    {
        context.AddFieldLabel(BestmixToken.Field_LivestockStage, "LivestockStageDescriptionOrNoDescription");
    }
    
    public static void AddDefaultVersionField<T>(this NorrorelGridContext<T> context)
    {
        // This is the only default field that sets an alignment; the version column is
        // right-aligned.
        context.AddFieldLabel(NorrorelTranslateToken.Field_Version, "Version").WithAlignment(NorrorelGridFieldAlignment.Right);
    }
    
    public static void AddDefaultStatusField<T>(this NorrorelGridContext<T> context)
    {
        context.AddFieldLabel(BestmixToken.Field_Status, "StatusDescriptionOrNoDescription").WithIsVisible(false);
    }
    
    public static void AddDefaultTypeField<T>(this NorrorelGridContext<T> context)
    {
        // Binds to DomainSubType but names the field
        // DomainSubTypeTranslateTokenTokenTranslatedValue, so here the binding path and the field
        // name differ.
        context.AddFieldLabel(NorrorelTranslateToken.Field_Type, "DomainSubType").WithName("DomainSubTypeTranslateTokenTokenTranslatedValue");
    }
    
    public static void AddDefaultCustomerField<T>(this NorrorelGridContext<T> context)
    {
        context.AddFieldLabel(BestmixToken.Field_Customer, "CustomerDescriptionOrNoDescription");
    }

    public static void AddDefaultSiteField<T>(this NorrorelGridContext<T> context)
    {
        context.AddFieldLabel(BestmixToken.Field_Site, "SiteDescriptionOrNoDescription");
    }

    public static void AddDefaultFolderField<T>(this NorrorelGridContext<T> context)
    {
        context.AddFieldLabel(NorrorelTranslateToken.Field_Folder, "FolderDisplayValue");
    }

    public static void AddDefaultExtendedDescriptionField<T>(this NorrorelGridContext<T> context)
    {
        context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, "ExtendedDescription").WithName("ExtendedDescriptionText").WithIsVisible(false);
    }

    public static void AddDefaultCodeField<T>(this NorrorelGridContext<T> context)
    {
        context.AddFieldLabel(NorrorelTranslateToken.Field_Code, "Code");
    }

    public static void AddDefaultDescriptionField<T>(this NorrorelGridContext<T> context)
    {
        // As with the extended description, the bound path and the field name differ: Description
        // is bound, and DescriptionText is the name.
        context.AddFieldLabel(NorrorelTranslateToken.Field_Description, "Description").WithName("DescriptionText");
    }
    
    /// <summary>
    /// Unlike the other defaults, the caller supplies both the token and the path. The field is
    /// hidden only when isVisible is passed as false, and checkbox auto-filter options are always
    /// switched on.
    /// </summary>
    public static void AddDefaultOverviewCheckBox<T>(this NorrorelGridContext<T> context, NorrorelTranslateToken key,
        string fieldBindingPath, bool isVisible = true)
    {
        context.AddFieldCheckBox(key, fieldBindingPath)
            .WithShowCheckboxAutoFilterOptions(true)
            .WithIsVisible(isVisible);
    }
}
