/*
 * Builds the audit trail's allergen, claims and composition history grids, and fills the detail
 * header texts for a chosen audit record. Each grid builder creates a typed grid context, adds its
 * columns, and binds DynamicItems to a lambda that reads the matching rows property each time it
 * is called, so a property later set to a new collection is picked up. Each grid also gets user
 * settings stored under its own key and is then published on its property. The allergen and
 * composition grids share one decimal count read from user data settings.
 */
using System;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.AuditTrail.Records;
using Bestmix.Domain.Dtos.AuditTrail.Records.Recipe;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.TableParameter;
using Bestmix.Frontend.ViewModels.Dtos.AuditTrail;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Main.Ingredients;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public partial class RecipeAuditTrailViewModel : DialogViewModelBase, ICanConfirm, IAuditTrailViewModel
{
    private void SetDetailViewAllergensGridContext()
    {
        var gridContext = new NorrorelGridContext<AuditTrailAllergensHistoryGridDataRow>();

        // The count is copied into the columns when the grid is built, so a later change to the
        // setting only applies once this method runs again.
        var decimals = GetCompositionDecimals();

        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);
        gridContext.AddFieldLabel(BestmixToken.Field_Unit, x => x.Unit);
        gridContext.AddFieldLabel(BestmixToken.Field_Field, x => x.Field);
        // A variable-type column formats each cell from that row's DataType, and the decimal count
        // is set on the column this call returns.
        gridContext.AddFieldVariableType("OldValue", NorrorelTranslateToken.Field_OldValue, x => x.VisualOldValue, x => x.DataType, null).NumberOfDecimals = decimals;
        gridContext.AddFieldVariableType("NewValue", NorrorelTranslateToken.Field_NewValue, x => x.VisualNewValue, x => x.DataType, null).NumberOfDecimals = decimals;
        gridContext.DynamicItems = () => AllergenRows;

        gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(
            Bestmix.Domain.NorrorelEnums.UserSettingKey.Recipe_AuditTrail_AllergenGrid);

        this.DetailViewAllergensGridContext = gridContext;
    }

    private void SetDetailViewClaimsGridContext()
    {
        var gridContext = new NorrorelGridContext<AuditTrailClaimsHistoryGridDataRow>();

        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);
        gridContext.AddFieldLabel(BestmixToken.Field_Field, x => x.Field);
        // Claims value columns get no decimal count, unlike the allergen and composition value
        // columns.
        gridContext.AddFieldVariableType("OldValue", NorrorelTranslateToken.Field_OldValue, x => x.VisualOldValue, x => x.DataType);
        gridContext.AddFieldVariableType("NewValue", NorrorelTranslateToken.Field_NewValue, x => x.VisualNewValue, x => x.DataType);
        gridContext.DynamicItems = () => ClaimRows;

        gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(
            Bestmix.Domain.NorrorelEnums.UserSettingKey.Recipe_AuditTrail_ClaimsGrid);

        this.DetailViewClaimsGridContext = gridContext;
    }

    private void SetDetailViewCompositionGridContext()
    {
        var gridContext = new NorrorelGridContext<AuditTrailRecipeCompositionHistoryGridDataRow>();
        var decimals = GetCompositionDecimals();

        // The sub-recipe column is only added when the audit trail includes sub-recipes, and it
        // then comes first.
        if (_applicationSettings.RecipeAuditTrailIncludeSubRecipes)
        {
            gridContext.AddFieldLabel(BestmixToken.Field_SubRecipe, x => x.SubRecipe);
        }

        gridContext.AddFieldImageLabel(NorrorelTranslateToken.Field_Code, x => x.Code, x => x.Image);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);
        gridContext.AddFieldLabel(BestmixToken.Field_Site, x => x.Site);
        gridContext.AddFieldLabel(BestmixToken.Field_Customer, x => x.Customer);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Version, x => x.Version);

        // The dimension column appears only when dimensions are enabled, between Version and
        // Field.
        if (_applicationSettings.UseDimensions)
        {
            gridContext.AddFieldLabel(BestmixToken.Field_Dimension, x => x.Dimension);
        }

        gridContext.AddFieldLabel(BestmixToken.Field_Field, x => x.Field);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_OldType, x => x.OldType);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_NewType, x => x.NewType);
        // Old and new values are read-only numeric columns, so composition values are always shown
        // as numbers rather than formatted by a per-row data type.
        gridContext.AddFieldNumeric(NorrorelTranslateToken.Field_OldValue, x => x.VisualOldValue, isEditable: false, numberOfDecimals: decimals);
        gridContext.AddFieldNumeric(NorrorelTranslateToken.Field_NewValue, x => x.VisualNewValue, isEditable: false, numberOfDecimals: decimals);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Action, x => x.Action);
        gridContext.DynamicItems = () => CompositionRows;

        gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(
            Bestmix.Domain.NorrorelEnums.UserSettingKey.Recipe_AuditTrail_CompositionGrid);

        this.DetailViewCompositionGridContext = gridContext;
    }

    public void SetDetailScreenTile(IAuditRecord auditRecord)
    {
        // ModifiedOn is treated as UTC, and ConvertTimeFromUtc throws when its Kind is Local.
        var timeLocal = TimeZoneInfo.ConvertTimeFromUtc(auditRecord.ModifiedOn, TimeZoneInfo.Local);
        string dateString = timeLocal.ToString(System.Globalization.CultureInfo.CurrentCulture);

        // The user is matched by code in the cached user list, and the header falls back to the
        // raw code when none matches. For example, code "ABC" with no cached user gives "ABC - "
        // followed by the local date.
        var user = ApiClient.ListObjectCache.Get<ListUser>().FirstOrDefault(x => x.Code == auditRecord.UserCode);
        string formattedDate = $"{user?.Name ?? auditRecord.UserCode} - {dateString}";

        this.DetailsDisplayToken = formattedDate.AsToken();
    }

    public void SetCopiedFromHeader(IAuditRecord auditRecord)
    {
        // A record with no copy source clears and hides the header, so text left over from an
        // earlier record is not shown.
        if (auditRecord.CopiedFromId == null)
        {
            CopiedFromHeader = string.Empty;
            ShowCopiedFromHeader = false;
            return;
        }
        
        // The null check below shows the deleted-recipe label when the lookup returns nothing, and
        // the recipe's display value otherwise.
        ListRecipe cachedRecipe = ApiClient.ListObjectCache.Get<ListRecipe>(auditRecord.CopiedFromId!.Value, createBlockBySecurityIfNotFound: false);

        this.CopiedFromHeader = cachedRecipe != null ? BestmixToken.UiLabel_AuditTrailCopiedFrom.WithParams(cachedRecipe.DisplayValue) : BestmixToken.UiLabel_AuditTrailCopiedFromDeletedRecipe;
        this.ShowCopiedFromHeader = true;
    }

    private int GetCompositionDecimals()
    {
        var valueString = UserSettingsService.Data.GetValueForKey(Bestmix.Domain.NorrorelEnums.UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name);
        // An unset value gives 4, and a stored JSON value such as "2" gives 2 decimals.
        return valueString == null ? 4 : valueString.FromJson<int>();
    }

    internal static void ShowTableParameterDialog(object commandParameter, Func<AuditTrailParametersHistoryGridDataRow, object> getValue)
    {
        // The cast throws InvalidCastException if the command parameter is not a parameter history
        // row. getValue picks which of the row's values to open, and it must return a
        // TableParameterValue or the next cast throws.
        var row = (AuditTrailParametersHistoryGridDataRow)commandParameter;
        var dialog = new TableEditDialogViewModel((TableParameterValue)getValue(row));

        ApplicationServices.DialogProvider.ShowDialog(dialog, null);
    }
}
