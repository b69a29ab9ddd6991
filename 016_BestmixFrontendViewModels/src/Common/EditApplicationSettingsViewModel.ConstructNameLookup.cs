/*
 * Routes a cross-reference table chosen in the settings dialog into the edited settings, keyed by
 * connector type and by the name of the selection property. For each supported connector, the
 * chosen item's Id is written twice: into that connector's cross-reference tables object on
 * WorkingCopy and into a matching flat property on WorkingCopy, so the two stay equal. A null list
 * object stores null, which clears the choice. Property names a connector does not handle leave
 * everything unchanged, while an unknown connector type name raises an exception.
 */
using System.Collections.Frozen;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Common;

public sealed partial class EditApplicationSettingsViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
{
    /// <summary>
    /// Connector and property names are compared with ordinary string equality. They must therefore
    /// exactly match a connector type's Name and the nameof of the selection property, case
    /// included. Every branch runs synchronously, so the returned task is already complete when the
    /// method returns.
    /// </summary>
    public async Task ConstructNameLookup
        (string connectorTypeName, string propertyName, ListObject listObject)
    {
        // Branches are checked in order and the first matching connector Name wins. A null
        // connectorTypeName matches none of them and ends in the throw at the bottom.
        if (connectorTypeName == BestmixConnectorType.MyAFZ.Name)
        {
            // The chained assignment evaluates right to left: listObject?.Id is stored in the
            // tables object first, then the same value goes into the flat property. For example,
            // picking an item with Id 7 for IngredientCrossReferenceId sets both
            // MyAfzConnectorCrossReferenceTables.IngredientCrossReferenceId and
            // MyAfzIngredientCrossReferenceId to 7. The discard arm yields null without assigning
            // anything, so unrelated property names are ignored.
            var ids = propertyName switch
            {
                nameof(ConnectorCrossReferenceTableSelections.IngredientCrossReferenceId) =>
                    WorkingCopy.MyAfzIngredientCrossReferenceId =
                        WorkingCopy.MyAfzConnectorCrossReferenceTables.IngredientCrossReferenceId =
                            listObject?.Id,
                nameof(ConnectorCrossReferenceTableSelections.CustomerCrossReferenceId) =>
                    WorkingCopy.MyAfzCustomerCrossReferenceId =
                        WorkingCopy.MyAfzConnectorCrossReferenceTables.CustomerCrossReferenceId =
                            listObject?.Id,
                nameof(ConnectorCrossReferenceTableSelections.SiteCrossReferenceId) =>
                    WorkingCopy.MyAfzSiteCrossReferenceId =
                        WorkingCopy.MyAfzConnectorCrossReferenceTables.SiteCrossReferenceId =
                            listObject?.Id,
                nameof(ConnectorCrossReferenceTableSelections.NutrientCrossReferenceId) =>
                     WorkingCopy.MyAfzNutrientCrossReferenceId =
                        WorkingCopy.MyAfzConnectorCrossReferenceTables.NutrientCrossReferenceId =
                             listObject?.Id,
                nameof(ConnectorCrossReferenceTableSelections.UnitCrossReferenceId) =>
                    WorkingCopy.MyAfzUnitCrossReferenceId =
                        WorkingCopy.MyAfzConnectorCrossReferenceTables.UnitCrossReferenceId =
                            listObject?.Id,
                _ => null,
            };
        }

        else if (connectorTypeName == BestmixConnectorType.MyCVB.Name)
        {
            // Handles the same five selections as the MyAFZ branch, but writes to the
            // MyCvb-prefixed flat properties and the MyCvb tables object instead.
            var ids = propertyName switch
            {
                nameof(ConnectorCrossReferenceTableSelections.IngredientCrossReferenceId) =>
                    WorkingCopy.MyCvbIngredientCrossReferenceId =
                        WorkingCopy.MyCvbConnectorCrossReferenceTables.IngredientCrossReferenceId =
                            listObject?.Id,
                nameof(ConnectorCrossReferenceTableSelections.CustomerCrossReferenceId) =>
                    WorkingCopy.MyCvbCustomerCrossReferenceId =
                        WorkingCopy.MyCvbConnectorCrossReferenceTables.CustomerCrossReferenceId =
                            listObject?.Id,
                nameof(ConnectorCrossReferenceTableSelections.SiteCrossReferenceId) =>
                    WorkingCopy.MyCvbSiteCrossReferenceId =
                        WorkingCopy.MyCvbConnectorCrossReferenceTables.SiteCrossReferenceId =
                            listObject?.Id,
                nameof(ConnectorCrossReferenceTableSelections.NutrientCrossReferenceId) =>
                    WorkingCopy.MyCvbNutrientCrossReferenceId =
                        WorkingCopy.MyCvbConnectorCrossReferenceTables.NutrientCrossReferenceId =
                            listObject?.Id,
                nameof(ConnectorCrossReferenceTableSelections.UnitCrossReferenceId) =>
                    WorkingCopy.MyCvbUnitCrossReferenceId =
                        WorkingCopy.MyCvbConnectorCrossReferenceTables.UnitCrossReferenceId =
                            listObject?.Id,
                _ => null,
            };
        }

        else if (connectorTypeName == BestmixConnectorType.MyLivestock.Name)
        {
            // Only the parameter selection is handled for this connector; any other property name
            // falls through with no change.
            if (propertyName == nameof(ConnectorCrossReferenceTableSelections.ParameterCrossReferenceId))
            {
                var ids = WorkingCopy.MyLivestockParameterCrossReferenceId =
                              WorkingCopy.MyLivestockConnectorCrossReferenceTables.ParameterCrossReferenceId = listObject?.Id;
            }
        }

        else if (connectorTypeName == BestmixConnectorType.ExESS.Name)
        {
            // A statement switch is used here because one case reads from the tables object
            // instead of writing the list object's Id. Names with no matching case do nothing.
            switch (propertyName)
            {
                case nameof(ConnectorCrossReferenceTableSelections.IngredientCrossReferenceId):
                    WorkingCopy.ExessIngredientCrossReferenceId =
                        WorkingCopy.ExessConnectorCrossReferenceTables.IngredientCrossReferenceId =
                            listObject?.Id;
                    break;
                case nameof(ConnectorCrossReferenceTableSelections.RecipeCrossReferenceId):
                    WorkingCopy.ExessRecipeCrossReferenceId =
                        WorkingCopy.ExessConnectorCrossReferenceTables.RecipeCrossReferenceId = listObject?.Id;
                    break;
                case nameof(ConnectorCrossReferenceTableSelections.ProductMasterCrossReferenceId):
                    WorkingCopy.ExessProductMasterCrossReferenceId =
                        WorkingCopy.ExessConnectorCrossReferenceTables.ProductMasterCrossReferenceId =
                            listObject?.Id;
                    break;
                case nameof(ConnectorCrossReferenceTableSelections.LanguageCrossReferenceId):
                    WorkingCopy.ExessLanguageCrossReferenceId =
                        WorkingCopy.ExessConnectorCrossReferenceTables.LanguageCrossReferenceId =
                            listObject?.Id;
                    break;
                // This case runs in the opposite direction: listObject is ignored, and the flag
                // already on the tables object is copied to the flat property. When the tables
                // value holds nothing, GetValueOrDefault yields the default of its underlying
                // type.
                case nameof(ConnectorCrossReferenceTableSelections.UsePrefixesForIngredient):
                    WorkingCopy.ExessUsePrefixesForIngredient =
                        WorkingCopy.ExessConnectorCrossReferenceTables.UsePrefixesForIngredient.GetValueOrDefault();
                    break;
            }
        }
        else if (connectorTypeName == BestmixConnectorType.MyFeedPrint.Name)
        {
            // The nutrient selection maps to the input nutrient flat property, while the result
            // nutrient selection has its own tables and flat properties. This connector's tables
            // object is MyFeedPrintCrossReferenceTables, without the Connector prefix the others
            // use.
            var ids = propertyName switch
            {
                nameof(ConnectorCrossReferenceTableSelections.IngredientCrossReferenceId) =>
                    WorkingCopy.MyFeedPrintIngredientCrossReferenceId =
                        WorkingCopy.MyFeedPrintCrossReferenceTables.IngredientCrossReferenceId =
                            listObject?.Id,
                nameof(ConnectorCrossReferenceTableSelections.OriginCrossReferenceId) =>
                    WorkingCopy.MyFeedPrintOriginCrossReferenceId =
                        WorkingCopy.MyFeedPrintCrossReferenceTables.OriginCrossReferenceId =
                            listObject?.Id,
                nameof(ConnectorCrossReferenceTableSelections.SiteCrossReferenceId) =>
                    WorkingCopy.MyFeedPrintSiteCrossReferenceId =
                        WorkingCopy.MyFeedPrintCrossReferenceTables.SiteCrossReferenceId =
                            listObject?.Id,
                nameof(ConnectorCrossReferenceTableSelections.NutrientCrossReferenceId) =>
                WorkingCopy.MyFeedPrintInputNutrientCrossReferenceId =
                    WorkingCopy.MyFeedPrintCrossReferenceTables.NutrientCrossReferenceId =
                            listObject?.Id,
                nameof(ConnectorCrossReferenceTableSelections.MyFeedPrintResultNutrientCrossReferenceId) =>
            WorkingCopy.MyFeedPrintResultNutrientCrossReferenceId =
                WorkingCopy.MyFeedPrintCrossReferenceTables.MyFeedPrintResultNutrientCrossReferenceId =
                                        listObject?.Id,
                _ => null,
            };
        }
        else if (connectorTypeName == BestmixConnectorType.DairySim.Name)
        {
            // Only customer and nutrient selections exist for DairySim; ingredient, site or unit
            // names hit the discard arm and change nothing.
            var ids = propertyName switch
            {
                nameof(ConnectorCrossReferenceTableSelections.CustomerCrossReferenceId) =>
                    WorkingCopy.DairySimCustomerCrossReferenceId =
                        WorkingCopy.DairySimConnectorCrossReferenceTables.CustomerCrossReferenceId =
                            listObject?.Id,
                nameof(ConnectorCrossReferenceTableSelections.NutrientCrossReferenceId) =>
                    WorkingCopy.DairySimNutrientCrossReferenceId =
                        WorkingCopy.DairySimConnectorCrossReferenceTables.NutrientCrossReferenceId =
                            listObject?.Id,

                _ => null,
            };
        }
        else
        {
            // Reached for any connector type name not listed above, null included, so callers must
            // pass one of the six supported names.
            throw new NorrorelException(NorrorelExceptionCode.Enums, "Incorrect connector type.");
        }

        // Completes without yielding so the method fits its Task-returning signature; all the
        // assignments above have already happened by this point.
        await Task.CompletedTask;
    }
}
