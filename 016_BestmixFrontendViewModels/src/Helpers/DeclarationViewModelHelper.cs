/*
 * Static helpers for two kinds of grid: label-definition rows of a product master and
 * list-of-ingredients rows. Grid decorator callbacks pass a RowCellValue and a field name; the
 * helpers cast the current row to the expected row type and return a cell decoration (error icon
 * with tooltip, yellow override background, grey text) or null. Row colours are written straight
 * onto the row objects, so decorating any ingredient cell can also recolour its whole row. Each
 * row's list of alternative sets depends on its DeclarationSetId and is loaded through the API
 * client. CheckPriorityViolations sets the PriorityViolation flags that the restriction decorator
 * reads, so those flags only show up after it has run.
 */
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.ListObjects;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.TranslateTokens;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
namespace Bestmix.Frontend.ViewModels.Helpers;

/// <summary>
/// Holds no instance state; the only shared values are the two public field-name strings below,
/// which callers pass as fieldName to get priority-column behaviour.
/// </summary>
public static class DeclarationViewModelHelper
{
    /// <summary>
    /// Field names with no matching row property; the restriction decorator treats them as the
    /// priority-value columns. PriorityValue1 gets the min/max value icons and the priority icon,
    /// PriorityValue2 gets the priority icon only.
    /// </summary>
    public static string PriorityValue1 = "PriorityValue1";
    public static string PriorityValue2 = "PriorityValue2";

    /// <summary>
    /// Sets the colours of every row, resetting first so that a row that stopped being read-only
    /// loses the read-only colours from an earlier call.
    /// </summary>
    public static void SetCustomRowColoring(NorrorelObservableCollection<ProductMasterLabelDefinitionRow> productMasterLabelDefinitions)
    {
        // A null collection is ignored instead of throwing.
        if (productMasterLabelDefinitions is null)
        {
            return;
        }

        foreach (var row in productMasterLabelDefinitions)
        {
            row.RowColor = NorrorelColor.None;
            row.AlternateRowColor = NorrorelColor.Grid_AlternateRow;
            // Read-only rows get the product-only-material colour pair in place of the default
            // grid colours.
            if (row.IsReadOnly)
            {
                row.RowColor = BestmixColor.ProductOnlyMaterial;
                row.AlternateRowColor = BestmixColor.ProductOnlyMaterialAlternate;
            }
        }
    }

    /// <summary>
    /// Checks run in a fixed order and the first match wins, so an error decoration always beats
    /// the yellow override background of the same cell. For Code, SiteId, FolderId,
    /// LabelDefinitionId, DeclarationSetId and Language1Id, a cell is flagged as a missing required
    /// value when it is empty while another key field of the row is filled. Example: a row with
    /// only FolderId set flags Code, SiteId, LabelDefinitionId, DeclarationSetId and Language1Id.
    /// Fields not named here return null.
    /// </summary>
    public static NorrorelGridCellDecoration? Decorating(RowCellValue rowCell, string fieldName, bool? isOverridden = null)
    {
        // The grid hands over its current row untyped; this method only works for label-definition
        // rows.
        var row = rowCell.CurrentRow.Cast<ProductMasterLabelDefinitionRow>();

        // Invalid characters are checked before emptiness, and only once a label definition is
        // chosen; an empty Code on such a row falls through to the required-value check further
        // down.
        if (fieldName == nameof(ProductMasterLabelDefinitionRow.Code))
        {
            if (row.LabelDefinitionId.HasValue && row.Code.ContainsAny(Constants.InvalidCodeCharacters))
            {
                return new NorrorelGridCellDecoration(foregroundColor: BestmixColor.LightRed, icon: NorrorelImage.Cancel, toolTipToken: NorrorelTranslateToken.InvalidCharacters);
            }
        }

        // Each block below flags an empty Code when one other key field is filled. ProductMasterId
        // is compared with 0 instead of HasValue, so 0 counts as "not set" for it.
        if (fieldName == nameof(ProductMasterLabelDefinitionRow.Code))
        {
            if (row.SiteId.HasValue && row.Code.IsNullOrEmpty())
            {
                return new NorrorelGridCellDecoration(foregroundColor: BestmixColor.LightRed, icon: NorrorelImage.Cancel, toolTipToken: BestmixToken.Tooltip_RequiredValueNotFilled);
            }
        }

        if (fieldName == nameof(ProductMasterLabelDefinitionRow.Code))
        {
            if (row.CustomerId.HasValue && row.Code.IsNullOrEmpty())
            {
                return new NorrorelGridCellDecoration(foregroundColor: BestmixColor.LightRed, icon: NorrorelImage.Cancel, toolTipToken: BestmixToken.Tooltip_RequiredValueNotFilled);
            }
        }

        if (fieldName == nameof(ProductMasterLabelDefinitionRow.Code))
        {
            if (row.FolderId.HasValue && row.Code.IsNullOrEmpty())
            {
                return new NorrorelGridCellDecoration(foregroundColor: BestmixColor.LightRed, icon: NorrorelImage.Cancel, toolTipToken: BestmixToken.Tooltip_RequiredValueNotFilled);
            }
        }

        if (fieldName == nameof(ProductMasterLabelDefinitionRow.Code))
        {
            if (row.ProductMasterId != 0 && row.Code.IsNullOrEmpty())
            {
                return new NorrorelGridCellDecoration(foregroundColor: BestmixColor.LightRed, icon: NorrorelImage.Cancel, toolTipToken: BestmixToken.Tooltip_RequiredValueNotFilled);
            }
        }

        if (fieldName == nameof(ProductMasterLabelDefinitionRow.Code))
        {
            if (row.LabelDefinitionId.HasValue && row.Code.IsNullOrEmpty())
            {
                return new NorrorelGridCellDecoration(foregroundColor: BestmixColor.LightRed, icon: NorrorelImage.Cancel, toolTipToken: BestmixToken.Tooltip_RequiredValueNotFilled);
            }
        }

        if (fieldName == nameof(ProductMasterLabelDefinitionRow.Code))
        {
            if (row.DeclarationSetId.HasValue && row.Code.IsNullOrEmpty())
            {
                return new NorrorelGridCellDecoration(foregroundColor: BestmixColor.LightRed, icon: NorrorelImage.Cancel, toolTipToken: BestmixToken.Tooltip_RequiredValueNotFilled);
            }
        }

        if (fieldName == nameof(ProductMasterLabelDefinitionRow.Code))
        {
            if (row.Language1Id.HasValue && row.Code.IsNullOrEmpty())
            {
                return new NorrorelGridCellDecoration(foregroundColor: BestmixColor.LightRed, icon: NorrorelImage.Cancel, toolTipToken: BestmixToken.Tooltip_RequiredValueNotFilled);
            }
        }

        // Reached only when none of the Code errors matched. The yellow background marks a value
        // that the caller reports as overridden.
        if (fieldName == nameof(ProductMasterLabelDefinitionRow.Code) && isOverridden.GetValueOrDefault())
        {
            return new NorrorelGridCellDecoration(backgroundColor: BestmixColor.GridCellColorYellow);
        }

        // From here on the pattern repeats for the other key columns: a non-empty Code makes the
        // column required, and so does any other filled key field. SiteId is not checked against
        // itself.
        if (fieldName == nameof(ProductMasterLabelDefinitionRow.SiteId) && row.Code.IsNotNullOrEmpty())
        {
            if (!row.SiteId.HasValue)
            {
                return new NorrorelGridCellDecoration(foregroundColor: BestmixColor.LightRed, icon: NorrorelImage.Cancel, toolTipToken: BestmixToken.Tooltip_RequiredValueNotFilled);
            }
        }

        // CustomerId, FolderId, ProductMasterId, LabelDefinitionId, DeclarationSetId and
        // Language1Id each make SiteId required.
        if (fieldName == nameof(ProductMasterLabelDefinitionRow.SiteId))
        {
            if (row.CustomerId.HasValue && !row.SiteId.HasValue)
            {
                return new NorrorelGridCellDecoration(foregroundColor: BestmixColor.LightRed, icon: NorrorelImage.Cancel, toolTipToken: BestmixToken.Tooltip_RequiredValueNotFilled);
            }
        }

        if (fieldName == nameof(ProductMasterLabelDefinitionRow.SiteId))
        {
            if (row.FolderId.HasValue && !row.SiteId.HasValue)
            {
                return new NorrorelGridCellDecoration(foregroundColor: BestmixColor.LightRed, icon: NorrorelImage.Cancel, toolTipToken: BestmixToken.Tooltip_RequiredValueNotFilled);
            }
        }

        if (fieldName == nameof(ProductMasterLabelDefinitionRow.SiteId))
        {
            if (row.ProductMasterId != 0 && !row.SiteId.HasValue)
            {
                return new NorrorelGridCellDecoration(foregroundColor: BestmixColor.LightRed, icon: NorrorelImage.Cancel, toolTipToken: BestmixToken.Tooltip_RequiredValueNotFilled);
            }
        }

        if (fieldName == nameof(ProductMasterLabelDefinitionRow.SiteId))
        {
            if (row.LabelDefinitionId.HasValue && !row.SiteId.HasValue)
            {
                return new NorrorelGridCellDecoration(foregroundColor: BestmixColor.LightRed, icon: NorrorelImage.Cancel, toolTipToken: BestmixToken.Tooltip_RequiredValueNotFilled);
            }
        }

        if (fieldName == nameof(ProductMasterLabelDefinitionRow.SiteId))
        {
            if (row.DeclarationSetId.HasValue && !row.SiteId.HasValue)
            {
                return new NorrorelGridCellDecoration(foregroundColor: BestmixColor.LightRed, icon: NorrorelImage.Cancel, toolTipToken: BestmixToken.Tooltip_RequiredValueNotFilled);
            }
        }

        if (fieldName == nameof(ProductMasterLabelDefinitionRow.SiteId))
        {
            if (row.Language1Id.HasValue && !row.SiteId.HasValue)
            {
                return new NorrorelGridCellDecoration(foregroundColor: BestmixColor.LightRed, icon: NorrorelImage.Cancel, toolTipToken: BestmixToken.Tooltip_RequiredValueNotFilled);
            }
        }

        if (fieldName == nameof(ProductMasterLabelDefinitionRow.SiteId) && isOverridden.GetValueOrDefault())
        {
            return new NorrorelGridCellDecoration(backgroundColor: BestmixColor.GridCellColorYellow);
        }

        // CustomerId is never flagged as required; it only gets the override highlight. Only Code,
        // SiteId, CustomerId and DeclarationSetId get the yellow override background in this
        // method.
        if (fieldName == nameof(ProductMasterLabelDefinitionRow.CustomerId) && isOverridden.GetValueOrDefault())
        {
            return new NorrorelGridCellDecoration(backgroundColor: BestmixColor.GridCellColorYellow);
        }

        // FolderId becomes required through Code, CustomerId, ProductMasterId, LabelDefinitionId,
        // DeclarationSetId or Language1Id; SiteId is not part of its checks.
        if (fieldName == nameof(ProductMasterLabelDefinitionRow.FolderId) && row.Code.IsNotNullOrEmpty())
        {
            if (!row.FolderId.HasValue)
            {
                return new NorrorelGridCellDecoration(foregroundColor: BestmixColor.LightRed, icon: NorrorelImage.Cancel, toolTipToken: BestmixToken.Tooltip_RequiredValueNotFilled);
            }
        }

        if (fieldName == nameof(ProductMasterLabelDefinitionRow.FolderId))
        {
            if (row.CustomerId.HasValue && !row.FolderId.HasValue)
            {
                return new NorrorelGridCellDecoration(foregroundColor: BestmixColor.LightRed, icon: NorrorelImage.Cancel, toolTipToken: BestmixToken.Tooltip_RequiredValueNotFilled);
            }
        }

        if (fieldName == nameof(ProductMasterLabelDefinitionRow.FolderId))
        {
            if (row.CustomerId.HasValue && !row.FolderId.HasValue)
            {
                return new NorrorelGridCellDecoration(foregroundColor: BestmixColor.LightRed, icon: NorrorelImage.Cancel, toolTipToken: BestmixToken.Tooltip_RequiredValueNotFilled);
            }
        }

        if (fieldName == nameof(ProductMasterLabelDefinitionRow.FolderId))
        {
            if (row.ProductMasterId != 0 && !row.FolderId.HasValue)
            {
                return new NorrorelGridCellDecoration(foregroundColor: BestmixColor.LightRed, icon: NorrorelImage.Cancel, toolTipToken: BestmixToken.Tooltip_RequiredValueNotFilled);
            }
        }

        if (fieldName == nameof(ProductMasterLabelDefinitionRow.FolderId))
        {
            if (row.LabelDefinitionId.HasValue && !row.FolderId.HasValue)
            {
                return new NorrorelGridCellDecoration(foregroundColor: BestmixColor.LightRed, icon: NorrorelImage.Cancel, toolTipToken: BestmixToken.Tooltip_RequiredValueNotFilled);
            }
        }

        if (fieldName == nameof(ProductMasterLabelDefinitionRow.FolderId))
        {
            if (row.DeclarationSetId.HasValue && !row.FolderId.HasValue)
            {
                return new NorrorelGridCellDecoration(foregroundColor: BestmixColor.LightRed, icon: NorrorelImage.Cancel, toolTipToken: BestmixToken.Tooltip_RequiredValueNotFilled);
            }
        }

        if (fieldName == nameof(ProductMasterLabelDefinitionRow.FolderId))
        {
            if (row.Language1Id.HasValue && !row.FolderId.HasValue)
            {
                return new NorrorelGridCellDecoration(foregroundColor: BestmixColor.LightRed, icon: NorrorelImage.Cancel, toolTipToken: BestmixToken.Tooltip_RequiredValueNotFilled);
            }
        }

        // LabelDefinitionId follows the same pattern, checked against Code, CustomerId, FolderId,
        // ProductMasterId, DeclarationSetId and Language1Id.
        if (fieldName == nameof(ProductMasterLabelDefinitionRow.LabelDefinitionId) && row.Code.IsNotNullOrEmpty())
        {
            if (!row.LabelDefinitionId.HasValue)
            {
                return new NorrorelGridCellDecoration(foregroundColor: BestmixColor.LightRed, icon: NorrorelImage.Cancel, toolTipToken: BestmixToken.Tooltip_RequiredValueNotFilled);
            }
        }

        if (fieldName == nameof(ProductMasterLabelDefinitionRow.LabelDefinitionId))
        {
            if (row.CustomerId.HasValue && !row.LabelDefinitionId.HasValue)
            {
                return new NorrorelGridCellDecoration(foregroundColor: BestmixColor.LightRed, icon: NorrorelImage.Cancel, toolTipToken: BestmixToken.Tooltip_RequiredValueNotFilled);
            }
        }

        if (fieldName == nameof(ProductMasterLabelDefinitionRow.LabelDefinitionId))
        {
            if (row.CustomerId.HasValue && !row.LabelDefinitionId.HasValue)
            {
                return new NorrorelGridCellDecoration(foregroundColor: BestmixColor.LightRed, icon: NorrorelImage.Cancel, toolTipToken: BestmixToken.Tooltip_RequiredValueNotFilled);
            }
        }

        if (fieldName == nameof(ProductMasterLabelDefinitionRow.LabelDefinitionId))
        {
            if (row.FolderId.HasValue && !row.LabelDefinitionId.HasValue)
            {
                return new NorrorelGridCellDecoration(foregroundColor: BestmixColor.LightRed, icon: NorrorelImage.Cancel, toolTipToken: BestmixToken.Tooltip_RequiredValueNotFilled);
            }
        }

        if (fieldName == nameof(ProductMasterLabelDefinitionRow.LabelDefinitionId))
        {
            if (row.ProductMasterId != 0 && !row.LabelDefinitionId.HasValue)
            {
                return new NorrorelGridCellDecoration(foregroundColor: BestmixColor.LightRed, icon: NorrorelImage.Cancel, toolTipToken: BestmixToken.Tooltip_RequiredValueNotFilled);
            }
        }

        if (fieldName == nameof(ProductMasterLabelDefinitionRow.LabelDefinitionId))
        {
            if (row.DeclarationSetId.HasValue && !row.LabelDefinitionId.HasValue)
            {
                return new NorrorelGridCellDecoration(foregroundColor: BestmixColor.LightRed, icon: NorrorelImage.Cancel, toolTipToken: BestmixToken.Tooltip_RequiredValueNotFilled);
            }
        }

        if (fieldName == nameof(ProductMasterLabelDefinitionRow.LabelDefinitionId))
        {
            if (row.Language1Id.HasValue && !row.LabelDefinitionId.HasValue)
            {
                return new NorrorelGridCellDecoration(foregroundColor: BestmixColor.LightRed, icon: NorrorelImage.Cancel, toolTipToken: BestmixToken.Tooltip_RequiredValueNotFilled);
            }
        }

        // DeclarationSetId is checked against Code, CustomerId, FolderId, ProductMasterId,
        // LabelDefinitionId and Language1Id, then gets the override highlight.
        if (fieldName == nameof(ProductMasterLabelDefinitionRow.DeclarationSetId) && row.Code.IsNotNullOrEmpty())
        {
            if (!row.DeclarationSetId.HasValue)
            {
                return new NorrorelGridCellDecoration(foregroundColor: BestmixColor.LightRed, icon: NorrorelImage.Cancel, toolTipToken: BestmixToken.Tooltip_RequiredValueNotFilled);
            }
        }

        if (fieldName == nameof(ProductMasterLabelDefinitionRow.DeclarationSetId))
        {
            if (row.CustomerId.HasValue && !row.DeclarationSetId.HasValue)
            {
                return new NorrorelGridCellDecoration(foregroundColor: BestmixColor.LightRed, icon: NorrorelImage.Cancel, toolTipToken: BestmixToken.Tooltip_RequiredValueNotFilled);
            }
        }

        if (fieldName == nameof(ProductMasterLabelDefinitionRow.DeclarationSetId))
        {
            if (row.CustomerId.HasValue && !row.DeclarationSetId.HasValue)
            {
                return new NorrorelGridCellDecoration(foregroundColor: BestmixColor.LightRed, icon: NorrorelImage.Cancel, toolTipToken: BestmixToken.Tooltip_RequiredValueNotFilled);
            }
        }

        if (fieldName == nameof(ProductMasterLabelDefinitionRow.DeclarationSetId))
        {
            if (row.FolderId.HasValue && !row.DeclarationSetId.HasValue)
            {
                return new NorrorelGridCellDecoration(foregroundColor: BestmixColor.LightRed, icon: NorrorelImage.Cancel, toolTipToken: BestmixToken.Tooltip_RequiredValueNotFilled);
            }
        }

        if (fieldName == nameof(ProductMasterLabelDefinitionRow.DeclarationSetId))
        {
            if (row.ProductMasterId != 0 && !row.DeclarationSetId.HasValue)
            {
                return new NorrorelGridCellDecoration(foregroundColor: BestmixColor.LightRed, icon: NorrorelImage.Cancel, toolTipToken: BestmixToken.Tooltip_RequiredValueNotFilled);
            }
        }

        if (fieldName == nameof(ProductMasterLabelDefinitionRow.DeclarationSetId))
        {
            if (row.LabelDefinitionId.HasValue && !row.DeclarationSetId.HasValue)
            {
                return new NorrorelGridCellDecoration(foregroundColor: BestmixColor.LightRed, icon: NorrorelImage.Cancel, toolTipToken: BestmixToken.Tooltip_RequiredValueNotFilled);
            }
        }

        if (fieldName == nameof(ProductMasterLabelDefinitionRow.DeclarationSetId))
        {
            if (row.Language1Id.HasValue && !row.DeclarationSetId.HasValue)
            {
                return new NorrorelGridCellDecoration(foregroundColor: BestmixColor.LightRed, icon: NorrorelImage.Cancel, toolTipToken: BestmixToken.Tooltip_RequiredValueNotFilled);
            }
        }

        if (fieldName == nameof(ProductMasterLabelDefinitionRow.DeclarationSetId) && isOverridden.GetValueOrDefault())
        {
            return new NorrorelGridCellDecoration(backgroundColor: BestmixColor.GridCellColorYellow);
        }

        // Language1Id is checked against Code, CustomerId, FolderId, ProductMasterId,
        // LabelDefinitionId and DeclarationSetId.
        if (fieldName == nameof(ProductMasterLabelDefinitionRow.Language1Id) && row.Code.IsNotNullOrEmpty())
        {
            if (!row.Language1Id.HasValue)
            {
                return new NorrorelGridCellDecoration(foregroundColor: BestmixColor.LightRed, icon: NorrorelImage.Cancel, toolTipToken: BestmixToken.Tooltip_RequiredValueNotFilled);
            }
        }

        if (fieldName == nameof(ProductMasterLabelDefinitionRow.Language1Id))
        {
            if (row.CustomerId.HasValue && !row.Language1Id.HasValue)
            {
                return new NorrorelGridCellDecoration(foregroundColor: BestmixColor.LightRed, icon: NorrorelImage.Cancel, toolTipToken: BestmixToken.Tooltip_RequiredValueNotFilled);
            }
        }

        if (fieldName == nameof(ProductMasterLabelDefinitionRow.Language1Id))
        {
            if (row.CustomerId.HasValue && !row.Language1Id.HasValue)
            {
                return new NorrorelGridCellDecoration(foregroundColor: BestmixColor.LightRed, icon: NorrorelImage.Cancel, toolTipToken: BestmixToken.Tooltip_RequiredValueNotFilled);
            }
        }

        if (fieldName == nameof(ProductMasterLabelDefinitionRow.Language1Id))
        {
            if (row.FolderId.HasValue && !row.Language1Id.HasValue)
            {
                return new NorrorelGridCellDecoration(foregroundColor: BestmixColor.LightRed, icon: NorrorelImage.Cancel, toolTipToken: BestmixToken.Tooltip_RequiredValueNotFilled);
            }
        }

        if (fieldName == nameof(ProductMasterLabelDefinitionRow.Language1Id))
        {
            if (row.ProductMasterId != 0 && !row.Language1Id.HasValue)
            {
                return new NorrorelGridCellDecoration(foregroundColor: BestmixColor.LightRed, icon: NorrorelImage.Cancel, toolTipToken: BestmixToken.Tooltip_RequiredValueNotFilled);
            }
        }

        if (fieldName == nameof(ProductMasterLabelDefinitionRow.Language1Id))
        {
            if (row.LabelDefinitionId.HasValue && !row.Language1Id.HasValue)
            {
                return new NorrorelGridCellDecoration(foregroundColor: BestmixColor.LightRed, icon: NorrorelImage.Cancel, toolTipToken: BestmixToken.Tooltip_RequiredValueNotFilled);
            }
        }

        if (fieldName == nameof(ProductMasterLabelDefinitionRow.Language1Id))
        {
            if (row.DeclarationSetId.HasValue && !row.Language1Id.HasValue)
            {
                return new NorrorelGridCellDecoration(foregroundColor: BestmixColor.LightRed, icon: NorrorelImage.Cancel, toolTipToken: BestmixToken.Tooltip_RequiredValueNotFilled);
            }
        }

        // No rule matched: the grid draws the cell without decoration.
        return null;
    }

    /// <summary>
    /// Decorates cells of list-of-ingredients detail rows: grey text for inactive descriptions and
    /// a yellow background on PrintValue, SplitCategory or Remove when the row's matching HasSet
    /// flag is true.
    /// </summary>
    public static NorrorelGridCellDecoration? DecoratingListOfIngredients(RowCellValue rowCell, string fieldName, bool? isOverridden = null)
    {
        var row = rowCell.CurrentRow.Cast<ListOfIngredientDetailRow>();

        // Extra-constraint-information rows are never decorated by this method.
        if (!row.IsExtraConstraintInformationRow)
        {
            if (fieldName == nameof(ListOfIngredientDetailRow.Description))
            {
                // A read-only child or a removed row keeps its description visible but greyed out.
                if (row.IsReadOnlyChild || row.IsRemoved)
                {
                    return new NorrorelGridCellDecoration{ TextColor = NorrorelColor.DisabledReadOnlyText };
                }
            }

            if (fieldName == nameof(ListOfIngredientDetailRow.PrintValue) && row.HasSetPrintValue)
            {
                return new NorrorelGridCellDecoration(backgroundColor: BestmixColor.GridCellColorYellow);
            }

            if (fieldName == nameof(ListOfIngredientDetailRow.SplitCategory) && row.HasSetSplitCategory)
            {
                return new NorrorelGridCellDecoration(backgroundColor: BestmixColor.GridCellColorYellow);
            }

            if (fieldName == nameof(ListOfIngredientDetailRow.Remove) && row.HasSetRemove)
            {
                return new NorrorelGridCellDecoration(backgroundColor: BestmixColor.GridCellColorYellow);
            }
        }

        // Other fields, and every cell of an extra-constraint-information row, return null.
        return null;
    }

    /// <summary>
    /// Shared yellow override highlight for callers that already know whether a value is
    /// overridden; null leaves the cell as is.
    /// </summary>
    public static NorrorelGridCellDecoration? HighlightOverride(bool isOverridden)
    {
        return isOverridden ? new NorrorelGridCellDecoration(backgroundColor: BestmixColor.GridCellColorYellow) : null;
    }

    /// <summary>
    /// Rows are handled one after another, each awaiting its own API calls, so the time grows with
    /// the number of rows.
    /// </summary>
    public static async Task InitializeAlternativeSetLists(NorrorelObservableCollection<ProductMasterLabelDefinitionRow> rowsToFill, INorrorelApiClient apiClient)
    {
        // Alternative Sets are bound through Custom classes, this function will init the entities - so Fast-fill will work.
        foreach (var iRow in rowsToFill)
        {
            await InitializeAlternativeSetLists(iRow, apiClient);
        }
    }

    /// <summary>
    /// Setter logic for the declaration-set cell: stores the new id, drops the chosen alternative
    /// set and reloads the allowed alternative sets for the row.
    /// </summary>
    public static async Task OnDeclarationSetChanged(ProductMasterLabelDefinitionRow row, ListDeclarationSet value, INorrorelApiClient apiClient)
    {
        // Choosing the same set again (or clearing an already empty one) returns early, so the
        // current alternative set survives and no API call is made.
        if (row.DeclarationSetId == value?.Id)
        {
            return;
        }

        row.DeclarationSetId = value?.Id;
        // Cleared because the chosen alternative set may not be offered by the new declaration
        // set.
        row.AlternativeSetId = null;

        await InitializeAlternativeSetLists(row, apiClient);
    }

    /// <summary>
    /// Fills row.AlternativeSets with those alternative sets whose ids are listed in the row's
    /// declaration set's AvailableAlternativeSets.
    /// </summary>
    public static async Task InitializeAlternativeSetLists(ProductMasterLabelDefinitionRow row, INorrorelApiClient apiClient)
    {
        // Without a declaration set, or when the loaded set reports no read permission, the list
        // is empty. A null DeclarationSet does not block loading, because the null-conditional
        // comparison gives false.
        if (!row.DeclarationSetId.HasValue || row.DeclarationSet?.HasReadPermission == false)
        {
            row.AlternativeSets = new List<ListAlternativeSet>();
        }
        else
        {
            // Two API calls per row: the full declaration set for its allowed ids, then every
            // alternative set list object.
            var declSet = await apiClient.Get<DeclarationSet>(row.DeclarationSetId.Value);
            var altSets = await apiClient.GetListObjects<ListAlternativeSet>();
            // A HashSet makes each id lookup in the filter below constant time; duplicate ids
            // collapse into one entry.
            var altSetIds = new HashSet<int>(declSet.AvailableAlternativeSets.EntityIds);
            // The result keeps the order of the API list, not the order of the ids in the
            // declaration set.
            row.AlternativeSets = altSets.Where(x => altSetIds.Contains(x.Id)).ToList();
        }
    }

    /// <summary>
    /// Creates a hierarchical, single-select <see cref="NorrorelGridContext"/> for choosing a declaration set.
    /// </summary>
    public static NorrorelGridContext<ListDeclarationSet> CreateDeclarationSetContext()
    {
        // Lookup grid with one unlabelled column and no header, filter row, footer, grid lines or
        // tree lines, showing declaration sets as a tree.
        var context = new NorrorelGridContext<ListDeclarationSet>();

        // One star width lets the single description column fill the whole grid.
        context.AddFieldLabel(NorrorelTranslateToken.NullToken, x => x.DescriptionOrNoDescription).WidthInStars = 1;

        context.ShowAutoFilterRow = false;
        context.ShowColumnHeaders = false;
        context.ShowGridLines = false;
        context.IsMultiSelect = false;
        context.AlternateRowColor = NorrorelColor.None;
        // Text is shown through DisplayValue; with no value member set, the lookup's value is the
        // selected list object itself rather than one of its properties.
        context.LookupDisplayMember = "DisplayValue";
        context.LookupValueMember = null;

        context.ShowFooter = false;

        context.HideTreeLines = true;

        context.IsHierarchical = true;

        return context;
    }

    /// <summary>
    /// Builds the icons and background for a constraint or value cell of an ingredient row and, as
    /// a side effect, recolours the row and sets an entity error on conflicting limits. It always
    /// returns a decoration, possibly empty, and icons from several checks stack on one cell.
    /// </summary>
    public static NorrorelGridCellDecoration RestrictionsDecoratorListOfIngredients<T>(T row, string fieldName, double? value, double? nonWaterValue, double? minimum, double? maximum, double? nonWaterMinimum, double? nonWaterMaximum)
        where T : class, IHasPriorityViolation
    {
        // A missing value counts as 0, so with minimum 2 and no value the value cell still gets
        // the below-minimum icon.
        value ??= 0;
        nonWaterValue ??= 0;

        var decoration = new NorrorelGridCellDecoration();
        // Tracks any conflicting min/max pair, whichever cell is being decorated, so the entity
        // error below is set no matter which field triggered the call.
        bool hasMinMaxError = false;

        // Minimum above maximum puts an error icon on both limit cells, each with its own message.
        if (minimum.HasValue && maximum.HasValue && minimum.Value.GreaterThanWithinTolerance(maximum.Value))
        {
            hasMinMaxError = true;
            if (fieldName == nameof(ListOfIngredientDetailRow.VisualMinimum))
            {
                decoration.Icons.Add(new NorrorelGridIcon(NorrorelImage.Cancel, BestmixToken.ErrMsg_MinimumGreaterThanMaximum));
            }
            if (fieldName == nameof(ListOfIngredientDetailRow.VisualMaximum))
            {
                decoration.Icons.Add(new NorrorelGridIcon(NorrorelImage.Cancel, BestmixToken.ErrMsg_MaximumLessThanMinimum));
            }
        }

        if (nonWaterMinimum.HasValue && nonWaterMaximum.HasValue && nonWaterMinimum.Value.GreaterThanWithinTolerance(nonWaterMaximum.Value))
        {
            hasMinMaxError = true;
            if (fieldName == nameof(ListOfIngredientDetailRow.VisualNonWaterMinimum))
            {
                decoration.Icons.Add(new NorrorelGridIcon(NorrorelImage.Cancel, BestmixToken.ErrMsg_MinimumGreaterThanMaximum));
            }
            if (fieldName == nameof(ListOfIngredientDetailRow.VisualNonWaterMaximum))
            {
                decoration.Icons.Add(new NorrorelGridIcon(NorrorelImage.Cancel, BestmixToken.ErrMsg_MaximumLessThanMinimum));
            }
        }

        // Below-minimum check for the normal value; it appears on the hydrated-value column or on
        // the first priority column.
        if (fieldName == nameof(ListOfIngredientDetailRow.VisualNonWaterHydratedValue) || fieldName == PriorityValue1 )
        {
            if (value.HasValue && minimum.HasValue && value.Value.LessThanWithinRelativeTolerance(minimum.Value))
            {
                decoration.Icons.Add(new NorrorelGridIcon(BestmixImage.ValueDown, BestmixToken.ErrMsg_ValueLessThanMinimum));
            }
        }

        if (fieldName == nameof(ListOfIngredientDetailRow.NonWaterValue))
        {
            if (nonWaterValue.HasValue && nonWaterMinimum.HasValue && nonWaterValue.Value.LessThanWithinRelativeTolerance(nonWaterMinimum.Value))
            {
                decoration.Icons.Add(new NorrorelGridIcon(BestmixImage.ValueDown, BestmixToken.ErrMsg_ValueLessThanMinimum));
            }
        }

        if (fieldName == nameof(ListOfIngredientDetailRow.VisualNonWaterHydratedValue) || fieldName == PriorityValue1)
        {
            if (value.HasValue && maximum.HasValue && value.Value.GreaterThanWithinRelativeTolerance(maximum.Value))
            {
                decoration.Icons.Add(new NorrorelGridIcon(BestmixImage.ValueUpRed, BestmixToken.ErrMsg_ValueGreaterThanMaximum));
            }
        }

        // The priority icon reads the flag set by CheckPriorityViolations and does not compute it
        // here.
        if (fieldName == PriorityValue1 || fieldName == PriorityValue2)
        {
            if (row.PriorityViolation)
            {
                decoration.Icons.Add(new NorrorelGridIcon(BestmixImage.ValueUpDown, BestmixToken.ErrMsg_PriorityNotRespected));
            }
        }

        if (fieldName == nameof(ListOfIngredientDetailRow.NonWaterValue))
        {
            if (nonWaterValue.HasValue && nonWaterMaximum.HasValue && nonWaterValue.Value.GreaterThanWithinRelativeTolerance(nonWaterMaximum.Value))
            {
                decoration.Icons.Add(new NorrorelGridIcon(BestmixImage.ValueUpRed, BestmixToken.ErrMsg_ValueGreaterThanMaximum));
            }
        }

        // Highlight equal min and max constraints.
        if (fieldName == nameof(ListOfIngredientDetailRow.VisualMinimum) && Bestmix.Frontend.ViewModels.Builders.CommonGridCellDecorators.ValueEqual(minimum, value) ||
            fieldName == nameof(ListOfIngredientDetailRow.VisualNonWaterMinimum) && Bestmix.Frontend.ViewModels.Builders.CommonGridCellDecorators.ValueEqual(nonWaterMinimum, nonWaterValue))
        {
            // Background colour taken from a user setting, used when a limit equals the value,
            // marking the constraint as binding.
            decoration.BackgroundColor = Bestmix.Frontend.ViewModels.Builders.CommonGridCellDecorators.MinOrMaxConstraintsValueEqualColor(UserSettingKey.GridColor_MinConstraintsValueEqual.Name);
        }

        // Same check for maximum limits; if both apply to one cell, the maximum colour wins
        // because it is set later.
        if (fieldName == nameof(ListOfIngredientDetailRow.VisualMaximum) && Bestmix.Frontend.ViewModels.Builders.CommonGridCellDecorators.ValueEqual(maximum, value) ||
            fieldName == nameof(ListOfIngredientDetailRow.VisualNonWaterMaximum) && Bestmix.Frontend.ViewModels.Builders.CommonGridCellDecorators.ValueEqual(nonWaterMaximum, nonWaterValue))
        {
            decoration.BackgroundColor = Bestmix.Frontend.ViewModels.Builders.CommonGridCellDecorators.MinOrMaxConstraintsValueEqualColor(UserSettingKey.GridColor_MaxConstraintsValueEqual.Name);
        }

        //Alternative MaterialRow coloring
        if (row is IHasCustomRowColor rowWithCustomColor)
        {
            // Runs for every decorated field, so the row colour is recomputed from the same values
            // on each cell.
            ApplyMaterialUnmetConstraintsRowColoring(rowWithCustomColor, value, maximum, minimum, nonWaterValue, nonWaterMinimum, nonWaterMaximum, row.PriorityViolation);
        }

        // Only rows that take entity errors get the conflicting-constraints message, and only when
        // a min/max conflict was found above.
        if (row is INorrorelErrorInfo rowWithEntityError && hasMinMaxError)
        {
            rowWithEntityError.SetEntityError(BestmixToken.ErrMsg_ConflictingConstraintsError);
        }

        // Returned even when nothing applied; an empty decoration leaves the cell looking normal.
        return decoration;
    }

    /// <summary>
    /// Colours the whole row dark/light red when its value breaks any limit or a priority, and
    /// removes that colouring once all are met.
    /// </summary>
    private static void ApplyMaterialUnmetConstraintsRowColoring(IHasCustomRowColor row, double? rowValue, double? maximum, double? minimum, double? nonWaterValue, double? nonWaterMinimum, double? nonWaterMaximum, bool priorityViolation)
    {
        // The only caller has already turned a null value into 0, so this return applies to direct
        // callers only.
        if (!rowValue.HasValue)
        {
            return;
        }

        // Any one of the five conditions is enough. The caller has already replaced a null
        // nonWaterValue with 0.
        if ((maximum.HasValue && rowValue.Value.GreaterThanWithinRelativeTolerance(maximum.Value))
            || (minimum.HasValue && rowValue.Value.LessThanWithinRelativeTolerance(minimum.Value))
            || (nonWaterMaximum.HasValue && nonWaterValue.Value.GreaterThanWithinRelativeTolerance(nonWaterMaximum.Value))
            || (nonWaterMinimum.HasValue && nonWaterValue.Value.LessThanWithinRelativeTolerance(nonWaterMinimum.Value))
            || priorityViolation)
        {
            row.RowColor = BestmixColor.GridCellColorDarkRed;
            row.AlternateRowColor = BestmixColor.GridCellColorLightRed;
        }
        else if (row.RowColor == BestmixColor.GridCellColorDarkRed && row.AlternateRowColor == BestmixColor.GridCellColorLightRed)
        {
            // The colours are reset only if they are exactly the red pair, so colours set
            // elsewhere, such as read-only colouring, are kept.
            row.RowColor = null;
            row.AlternateRowColor = null;
        }
    }

    /// <summary>
    /// Recomputes PriorityViolation for rows that have a VisualValue, for each priority index.
    /// Within one index, a row with a lower priority number must have a VisualValue larger than
    /// that of the next priority level by at least the minimum difference held by the marker row;
    /// otherwise both rows are flagged.
    /// </summary>
    public static void CheckPriorityViolations(IEnumerable<IHasPriorityViolation> listOfIngredientDetailRows)
    {
        // Rows without a VisualValue are never compared and keep whatever flag they had.
        var filteredList = listOfIngredientDetailRows.Where(x => x.VisualValue.HasValue).ToList();
        if (filteredList.Any())
        {
            // Flags are cleared first so a violation fixed since the last call disappears;
            // violations are only ever set afterwards.
            filteredList.ForEach(x => x.PriorityViolation = false);

            // The first row marked IsMinimumDifferencePerc holds, per priority index, the minimum
            // difference required. Without such a row the cleared flags stay cleared.
            var isMinimumDiff = listOfIngredientDetailRows.FirstOrDefault(x => x.IsMinimumDifferencePerc);

            if (isMinimumDiff != null)
            {
                // Priority indexes are taken from all compared rows, deduplicated and handled in
                // ascending order.
                foreach (var priorityId in filteredList.SelectMany(x => x.PriorityIndexes).Distinct().OrderBy(x => x).ToList())
                {
                    // Rows with no value for this index drop out. The rest are sorted by priority
                    // number, then by VisualValue, so inside each priority group the smallest
                    // value comes first.
                    var priorityRows = filteredList
                        .Select(x => (row: x, val: ToNullableInt32(x.Priority(priorityId))))
                        .Where(x => x.val.HasValue).OrderBy(x => x.val).ThenBy(x => x.row.VisualValue)
                        .ToList();

                    // A single row has nothing to compare with.
                    if (priorityRows.Count > 1)
                    {
                        // A missing difference, or one not boxed as a double, counts as 0. The
                        // tiny subtraction means a gap exactly equal to the minimum passes: with
                        // minimum 2, values 12 and 10 give 12 < 11.999999, which is false.
                        double minimumDifPerc = (isMinimumDiff.Priority(priorityId) as double? ?? 0.0) - 0.000001;
                        for (int i = 0; i < priorityRows.Count - 1; i++)
                        {
                            // j runs while the previous row is still in row i's group, so it
                            // reaches the rest of that group plus the first row, the one with the
                            // smallest value, of the next higher priority number.
                            for (int j = i + 1; j < priorityRows.Count && priorityRows[j - 1].val == priorityRows[i].val; j++)
                            {
                                // Only rows from the next priority group pass the first test.
                                // Example: A(1, 10), B(1, 12), C(2, 9), minimum 2: A and C are
                                // flagged because 10 < 10.999999, while B passes because 12 is not
                                // below 10.999999.
                                if (priorityRows[i].val < priorityRows[j].val &&
                                    priorityRows[i].row.VisualValue < priorityRows[j].row.VisualValue + minimumDifPerc)
                                {
                                    // Both rows of a failing pair are flagged, so each shows the
                                    // priority icon.
                                    priorityRows[i].row.PriorityViolation = priorityRows[j].row.PriorityViolation = true;
                                }
                            }
                        }
                    }

                }
            }
        }
    } 

    /// <summary>
    /// Non-null priority values go through Convert.ToInt32, which throws on a value it cannot
    /// convert.
    /// </summary>
    private static int? ToNullableInt32(object? o) => o is null ? (int?)null : Convert.ToInt32(o);
}
