/*
 * Builds the configuration of the grid where the user chooses replacements for recipe composition
 * materials. A fixed "Replace" band shows which material each row currently holds, and a fixed
 * "With" band holds the replacement type, material, version, constraints and amounts the user
 * enters. Rows are read from `_sharedState.CompositionRows` through a delegate, so the grid
 * follows that shared list instead of keeping a copy. Each editable column passes its edits to the
 * callback given to it. The replacement-material lookup needs per-type grid contexts that are
 * built asynchronously, so the method must be awaited before the context is used.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.Builders;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.GridFieldKeys;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

#nullable enable
namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.ChangeComposition.RecipeComposition;

public partial class SelectRecipeCompositionMaterialsToReplaceViewModel : WizardPageViewModelBase
{
 /// <summary>
 /// Each call returns a new context. The only asynchronous step is the await on
 /// CreateMaterialsGridContexts.
 /// </summary>
 private async Task<NorrorelGridContext<BatchProcessingChangeCompositionMaterialRow>> CreateReplaceMaterialsGridContext()
 {
  var context = new NorrorelGridContext<BatchProcessingChangeCompositionMaterialRow>();

  // The band is pinned and cannot be dragged, so the current-material columns stay together at a
  // fixed position.
  NorrorelGridBand replaceBand = new NorrorelGridBand(BestmixToken.UILabel_Replace).WithAllowMoving(false).WithIsFixed(true);
  context.GridBands.Add(replaceBand);

  context.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Material.Code)
   .WithDecorator<BatchProcessingChangeCompositionMaterialRow>(CompositionCodeDecorator)
   .WithBand(replaceBand);
  context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Material.DescriptionOrNoDescription)
   .WithBand(replaceBand);
  // The extended description column is created but starts hidden.
  context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Material.ExtendedDescriptionText)
   .WithIsVisible(false)
   .WithBand(replaceBand);
  context.AddFieldLabel(BestmixToken.Field_Site, x => x.Site.DescriptionOrNoDescription)
   .WithBand(replaceBand);
  context.AddFieldLabel(BestmixToken.Field_Customer, x => x.Customer.DescriptionOrNoDescription)
   .WithBand(replaceBand);
  context.AddFieldNumericInt(NorrorelTranslateToken.Field_Version, x => x.Version, false)
   .WithBand(replaceBand);
  // The status column is added only if either setting is on. When both are off, the column does
  // not exist at all, rather than being hidden.
  if (_appSettings.UseRecipeStatuses || _appSettings.UseStatuses)
  {
   context.AddFieldLabel(BestmixToken.Field_Status, x => x.Status.DescriptionOrNoDescription)
    .WithIsVisible(false)
    .WithBand(replaceBand);
  }

  NorrorelGridBand replaceWithBand = new NorrorelGridBand(BestmixToken.UILabel_With).WithAllowMoving(false).WithIsFixed(true);
  context.GridBands.Add(replaceWithBand);

  // The replacement types on offer depend on permissions, and the two product types also need the
  // UseProducts feature. For example, a user with only the AddRecipe permission gets a list
  // holding just Recipe. A user with no matching permission gets an empty list.
  var replaceByTypes = new List<NorrorelDomainType>();
  if (Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeEdit_Tab_AddIngredient))
   replaceByTypes.Add(BestmixDomainType.Ingredient);
  if (Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeEdit_Tab_AddRecipe))
   replaceByTypes.Add(BestmixDomainType.Recipe);
  if (Permissions.HasFeature(BestmixFeature.UseProducts) && Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeEdit_Tab_AddActiveProduct))
   replaceByTypes.Add(BestmixDomainType.ActiveProduct);
  if (Permissions.HasFeature(BestmixFeature.UseProducts) && Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeEdit_Tab_AddProduct))
   replaceByTypes.Add(BestmixDomainType.Product);

  // The type chosen here is stored in `ReplaceByType`. The material lookup below uses
  // `ReplaceByType` as its selector, so this choice decides which of the per-type contexts that
  // lookup shows for the row.
  BestmixGridContextBuilderExtensions.AddFieldEnumLookup<BatchProcessingChangeCompositionMaterialRow, NorrorelDomainType>(context, NorrorelTranslateToken.Field_Type, x => x.ReplaceByType, replaceByTypes, SelectedReplaceBy, false)
   .WithBand(replaceWithBand);

  Dictionary<NorrorelDomainType, INorrorelGridContext> materialsGridContexts = await CreateMaterialsGridContexts();

  // The material lookup switches its pick list per row by `ReplaceByType`, routes a selection
  // through SetReplaceWithMaterial, and has a clear button for emptying the replacement. The chain
  // ends by assigning `ShowSelectFromList` on the returned field.
  BestmixGridContextBuilderExtensions.AddFieldLookupMultiEntities<BatchProcessingChangeCompositionMaterialRow, IListObject>(context, this, BestmixToken.UiLabel_Material, x => x.ReplaceWithMaterial, x => x.ReplaceByType, materialsGridContexts, SetReplaceWithMaterial)
   .WithShowClearButton(true)
   .WithDecorator<BatchProcessingChangeCompositionMaterialRow>(CompositionReplaceWithCodeDecorator)
   .WithBand(replaceWithBand)
   .ShowSelectFromList = true;

  NorrorelGridContext<ListProduct> productVersionGridContext = BestmixFormContextBuilderExtensions.CreateProductVersionGridContext();
  // The version list for a row comes from that row's `ReplaceWithVersionLinkedProducts`. Read-only
  // state is checked per row. Visibility is a lambda over `ReplaceWithVersionColumnVisible`, so
  // the column can appear or hide without rebuilding the context.
  context.AddFieldListLookup(NorrorelTranslateToken.Field_Version, x => x.ReplaceWithVersion, productVersionGridContext, x => x.ReplaceWithVersionLinkedProducts, null, true, OnReplaceWithVersionEdited)
   .WithDynamicIsReadonly<BatchProcessingChangeCompositionMaterialRow>(x => x.IsReplaceWithVersionReadonly)
   .WithDynamicIsVisible(() => ReplaceWithVersionColumnVisible)
   .WithBand(replaceWithBand);

  // `nameof` passes the string "Use", which tells MaterialConstraintChanged which constraint
  // property was edited.
  context.AddFieldCheckBox((NorrorelGridFieldKey)FormulaCompositionGridFieldKey.Use, x => x.MaterialConstraint.Use, true, arg => MaterialConstraintChanged(nameof(BatchProcessingChangeCompositionMaterialRow.ChangeCompositionMaterialConstraint.Use), arg), false)
   .WithBand(replaceWithBand);
  context.AddFieldNumeric((NorrorelGridFieldKey)FormulaCompositionGridFieldKey.Min, x => x.MaterialConstraint.VisualMinimum, true, _compositionDecimals, OnMaterialsConstraintChanged_VisualMinimum)
   .WithBand(replaceWithBand);
  context.AddFieldNumeric((NorrorelGridFieldKey)FormulaCompositionGridFieldKey.Max, x => x.MaterialConstraint.VisualMaximum, true, _compositionDecimals, OnMaterialsConstraintChanged_VisualMaximum)
   .WithBand(replaceWithBand);

  // Min and Max pass true in this argument position, but the lower and upper limits pass this
  // permission flag instead.
  bool canManageLimits = Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ManageLowerAndUpperLimits);
  context.AddFieldNumeric((NorrorelGridFieldKey)FormulaCompositionGridFieldKey.LowerLimit, x => x.MaterialConstraint.VisualLowerLimit, canManageLimits, _compositionDecimals, OnMaterialsConstraintChanged_VisualLowerLimit)
   .WithBand(replaceWithBand);
  context.AddFieldNumeric((NorrorelGridFieldKey)FormulaCompositionGridFieldKey.UpperLimit, x => x.MaterialConstraint.VisualUpperLimit, canManageLimits, _compositionDecimals, OnMaterialsConstraintChanged_VisualUpperLimit)
   .WithBand(replaceWithBand);

  // If the unit system or its composition unit is null, the unit text becomes empty and the header
  // token gets an empty parameter.
  string compositionUnit = _wds.UnitSystem?.CompositionUnit?.DescriptionOrNoDescription ?? string.Empty;
  context.AddFieldNumeric((NorrorelGridFieldKey)FormulaCompositionGridFieldKey.IngoingWeightUnitAbs, x => x.CompositionValue.VisualAmountAbsolute, true, _compositionDecimals, OnMaterialsCompositionChanged_VisualAmountAbsolute)
   .WithDynamicIsVisible(() => AreNonPercentualColumnsVisible)
   .WithDynamicIsReadonly<BatchProcessingChangeCompositionMaterialRow>(x => x.IsReadOnlyComposition)
   .WithToken(BestmixToken.Field_IngoingWeight_Unit.WithParams(compositionUnit))
   .WithBand(replaceWithBand);
  // The header is Percentage when the display type name equals the InPercent name. Any other
  // display type gets the Batch header.
  context.AddFieldNumeric((NorrorelGridFieldKey)FormulaCompositionGridFieldKey.PercentBatch, x => x.CompositionValue.VisualAmountPercentage, true, _compositionDecimals, OnMaterialsCompositionChanged_VisualAmountPercentage)
   .WithDynamicIsVisible(() => AreCompositionColumnsVisible)
   .WithDynamicIsReadonly<BatchProcessingChangeCompositionMaterialRow>(x => x.IsReadOnlyComposition)
   .WithToken(_wds.CompositionDisplayTypeName == BestmixCompositionDisplayType.InPercent.Name ? BestmixToken.Field_Percentage : BestmixToken.Field_Batch)
   .WithBand(replaceWithBand);

  // The quantity and quantity-unit columns are added only if `_isQuantityColumnVisible` is set
  // when this method runs. A later change to that field does not add them to a context that is
  // already built.
  if (_isQuantityColumnVisible)
  {
   context.AddFieldNumeric((NorrorelGridFieldKey)FormulaCompositionGridFieldKey.Quantity, x => x.CompositionValue.VisualQuantity, true, _compositionDecimals, OnMaterialsCompositionChanged_VisualQuantity)
    .WithDynamicIsVisible(() => AreNonPercentualColumnsVisible)
    .WithDynamicIsReadonly<BatchProcessingChangeCompositionMaterialRow>(x => x.IsReadOnlyQuantity)
    .WithBand(replaceWithBand);

   // The combo box reads `_weightUnitList` through a lambda, so it uses whatever list the field
   // holds at the moment it is evaluated, not the list at build time.
   NorrorelGridContext<ListUnit> weightUnitContext = GridContextBuilder.CreateComboBoxContext<ListUnit>(() => _weightUnitList, null, x => x.DescriptionOrNoDescription, x => x);
   context.AddFieldLookup<ListUnit>((NorrorelGridFieldKey)FormulaCompositionGridFieldKey.QuantityUnit, x => x.CompositionValue.QuantityUnit, weightUnitContext, true, QuantityUnitColumnChanged)
    .WithShowClearButton(true)
    .WithDynamicIsVisible(() => AreNonPercentualColumnsVisible)
    .WithDynamicIsReadonly<BatchProcessingChangeCompositionMaterialRow>(x => x.IsReadOnlyQuantity)
    .WithBand(replaceWithBand);
  }

  // Rows are supplied by a delegate over the shared state, so the grid and the rest of the wizard
  // work on the same row collection.
  context.DynamicItems = () => _sharedState.CompositionRows;

  var contextMenuItems = new NorrorelMenuItemCollection();
  // The only menu entry removes materials. It is bound to Delete with no modifiers, and its `() =>
  // true` lets it be used at any time.
  contextMenuItems.Add(new NorrorelMenuItem[]
  {
   new NorrorelMenuButton(BestmixToken.Button_RemoveMaterials, NorrorelImage.Delete, CommandBuilder.Create(OnDeleteMaterials_Execute, null, Key.Delete, ModifierKeys.None, true), () => true, false)
  });
  context.ContextMenuItems = contextMenuItems;

  // Column layout settings are stored under a key reserved for this grid, so they stay separate
  // from the other composition grids.
  context.UserSettings = (IControlUserSetting)UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.BatchProcessingRecipeCompositionReplaceMaterialGrid);
  return context;
 }
}
