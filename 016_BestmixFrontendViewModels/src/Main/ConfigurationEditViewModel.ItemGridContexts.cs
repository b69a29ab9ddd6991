/*
 * Builds the grids that the configuration edit screen shows for feeding-livestock nutrients,
 * feeding-livestock parameters, functional security permissions and report definition file paths,
 * and keeps permission rows in line with their prerequisites. Each builder declares its columns
 * and points DynamicItems at a view-model collection. The three entity grids also get a delete
 * context-menu entry. That entry removes the selected rows through EntityIdBlobCollectionHelper
 * with an API function specific to the collection, then selects the first remaining row. The
 * security grid fetches its permissions and locks or unlocks dependent rows before any column is
 * added.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs.Common;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common;
using System.Linq;
using System.Linq.Expressions;


namespace Bestmix.Frontend.ViewModels.Main
{
	public sealed partial class ConfigurationEditViewModel : EditViewModelBase<Configuration>, IHasTabIndexValidation
	{
		/// <summary>
		/// Columns show the linked nutrient's code and descriptions as labels, with the extended
		/// description present but hidden at first. The optimization lookup offers every
		/// BestmixFeedingSheetNutrientConstraint value and also accepts an empty choice.
		/// </summary>
		private NorrorelGridContext<FeedingLivestockNutrient> CreateFeedingLivestockNutrientGridContext(NorrorelDomainType domainType)
		{
			var ctx = new NorrorelGridContext<FeedingLivestockNutrient>();

			ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Nutrient.Code);
			ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Nutrient.DescriptionText);
			ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Nutrient.ExtendedDescriptionText).WithIsVisible(false);

			ctx.AddFieldEnumLookup(BestmixToken.Button_Optimization, x => x.FeedingLivestockOptimizationType,
				NorrorelEnum.GetAll<BestmixFeedingSheetNutrientConstraint>(), allowNullInput: true);
			ctx.AddFieldCheckBox(BestmixToken.Field_ShowInCalculatedResult, x => x.ShowInCalculatedResult);

			// The menu caption gets the domain type's translated name, lower-cased by the UI
			// language's capitalization rules, as its parameter.
			var deleteEntries = BestmixToken.Button_RemoveEntities
				.WithParams(domainType.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization());
		
			var deleteCommand = CommandBuilder.CreateAsync(async o =>
			{
				// The current selection is handed to the helper before it is cleared; clearing
				// first would leave nothing to remove. Afterwards the first remaining nutrient, if
				// any, is selected so the grid keeps a current row.
				await Common.EntityIdBlobCollectionHelper.RemoveFromCollection(this, domainType, ApiFunction.RemoveIdsFeedingLivestockNutrientObjectCollection, ctx.SelectedItems);
				ctx.SelectedItems.Clear();

				if (FeedingLivestockNutrients.Any())
				{
					ctx.SelectedItems.Add(FeedingLivestockNutrients.First());
				}
			});

			// The delete button gets a lambda over HasAccessUpdate rather than its value at build
			// time.
			ctx.ContextMenuItems = new NorrorelMenuItemCollection(
				new NorrorelMenuButton(deleteEntries, NorrorelImage.Delete, deleteCommand, () => HasAccessUpdate));

			// Because DynamicItems is a lambda, the grid gets whichever collection
			// FeedingLivestockNutrients holds when the lambda is called.
			ctx.DynamicItems = () => FeedingLivestockNutrients;

			return ctx;
		}

		/// <summary>
		/// Has the same shape as the nutrient grid, plus a folder column, three show-in checkboxes,
		/// the parameter's translated sub-type and its unit's description. It is returned through
		/// the non-generic grid interface.
		/// </summary>
		private INorrorelGridContext CreateFeedingLivestockParametersGridContext(NorrorelDomainType domainType)
		{
			var ctx = new NorrorelGridContext<FeedingLivestockParameter>();
			ctx.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Parameter.Folder);
			ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Parameter.Code);
			ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Parameter.DescriptionText);
			ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Parameter.ExtendedDescriptionText).WithIsVisible(false);

			ctx.AddFieldCheckBox(BestmixToken.Field_ShowInAnimals, x => x.ShowInAnimals);
			ctx.AddFieldCheckBox(BestmixToken.Field_ShowInCalculatedResult, x => x.ShowInCalculatedResult);
			ctx.AddFieldCheckBox(BestmixToken.Field_ShowInReport, x => x.ShowInReport);

			ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.Parameter.DomainSubType.TranslateToken.TokenTranslatedValue);
			ctx.AddFieldLabel(BestmixToken.Field_Unit, x => x.Parameter.Unit.DescriptionText);

			var deleteEntries = BestmixToken.Button_RemoveEntities
				.WithParams(domainType.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization());

			var deleteCommand = CommandBuilder.CreateAsync(async o =>
			{
				// As with nutrients, the selection is removed through the parameter-specific API
				// function and then replaced by the first remaining parameter.
				await Common.EntityIdBlobCollectionHelper.RemoveFromCollection(this, domainType, ApiFunction.RemoveIdsFeedingLivestockParameterObjectCollection, ctx.SelectedItems);
				ctx.SelectedItems.Clear();

				if (FeedingLivestockParameters.Any())
				{
					ctx.SelectedItems.Add(FeedingLivestockParameters.First());
				}
			});
			ctx.ContextMenuItems = new NorrorelMenuItemCollection(
				new NorrorelMenuButton(deleteEntries, NorrorelImage.Delete, deleteCommand, () => HasAccessUpdate));

			ctx.DynamicItems = () => FeedingLivestockParameters;

			return ctx;
		}



		private void UpdateAllRequiredPermissions()
		{
			// Each row cascades down its dependent chain, so rows visited earlier in the list are
			// still updated when a later prerequisite is denied.
			foreach (var functionPermission in FunctionalPermissions)
			{
				UpdateRequiredPermissions(functionPermission);
			}
		}

		/// <summary>
		/// Dependents are the rows that GetDependentPermissions lists for this row's enum. When
		/// this row is ShowPrices, every row whose API function is ProjectOptimize also counts as a
		/// dependent. An allowed row only unlocks its dependents and leaves their Allowed value as
		/// it is; a denied row clears and locks them. Example: denying A, where B depends on A and
		/// C on B, sets B and C to Allowed false and ReadOnly true.
		/// </summary>
		private void UpdateRequiredPermissions(FunctionPermission permissionRow, bool recursive = true)
		{
			var dependentPermissions = NorrorelFunctionPermission.GetDependentPermissions(permissionRow.Enum);

			FunctionalPermissions
				.Where(p => dependentPermissions.Contains(p.Enum) || ((permissionRow.Enum == NorrorelFunctionPermission.ShowPrices) &&
				                                                      (p.Enum.ApiFunction ==
				                                                       ApiFunction.ProjectOptimize)))
				.ForEach(x =>
				{
					if (permissionRow.Allowed)
					{
						x.ReadOnly = false;
					}
					else
					{
						x.Allowed = false;
						x.ReadOnly = true;
					}

					// Nested calls omit the flag, so they recurse again with the default true.
					// Passing false limits the change to direct dependents. A locked x locks its
					// own dependents, while an unlocked x passes on its current Allowed value.
					if (recursive)
					{
						UpdateRequiredPermissions(x);
					}
				});
		}

		/// <summary>
		/// Each call replaces FunctionalPermissions with a fresh fetch and recomputes every lock
		/// before the columns are declared. The grid's first rows therefore already show dependent
		/// permissions locked.
		/// </summary>
		private NorrorelGridContext<FunctionPermission> CreateSecurityRoleFunctionalGridContext()
		{
			var ctx = new NorrorelGridContext<FunctionPermission>();
			FunctionalPermissions = FetchFunctionalPermissions();
			UpdateAllRequiredPermissions();

			// Column editability and the header checkbox use HasAccessUpdate's value at build
			// time, while each row's lock comes from its own ReadOnly flag. Cell edits go to
			// FunctionalPermissionEdited and header toggles go to
			// FunctionalPermissionColumnSelect.
			ctx.AddFieldCheckBox(BestmixToken.Field_Select, x => x.Allowed, HasAccessUpdate, FunctionalPermissionEdited)
				.WithWidthInPixels(100)
				.WithShowHeaderCheckBox(HasAccessUpdate)
				.WithHeaderCheckboxChanged(FunctionalPermissionColumnSelect)
				.WithDynamicIsReadonly<FunctionPermission>(x => x.ReadOnly);

			ctx.AddFieldLabel(BestmixToken.Field_Item, x => x.Enum.DomainType.TranslateToken.TokenTranslatedValue)
				.WithWidthInPixels(250);
			ctx.AddFieldLabel(BestmixToken.UiLabel_Security_Type, x => x.Type);
			// One star lets the function column take the width left over by the fixed 100- and
			// 250-pixel columns.
			ctx.AddFieldLabel(BestmixToken.UiLabel_Security_Function, x => x.Function)
				.WithWidthInStars(1);

			ctx.DynamicItems = () => FunctionalPermissions;

			return ctx;
		}
		/// <summary>
		/// Shows code and descriptions as labels, an editable file path, and a required file format
		/// chosen only from the report-definition layouts. Unlike the feeding grids, the domain
		/// type is fixed to ReportDefinition rather than passed in.
		/// </summary>
		private NorrorelGridContext<ReportDefinitionFilePath> CreateReportDefinitionFilePathGridContext()
		{
			var ctx = new NorrorelGridContext<ReportDefinitionFilePath>();

			ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.ReportDefinition.Code);
			ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.ReportDefinition.DescriptionText);
			ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ReportDefinition.ExtendedDescriptionText).WithIsVisible(false);
			ctx.AddFieldFileEdit(BestmixToken.Field_FilePath, x => x.FilePath);

			var allowedReportDefinitionLayouts = BestmixFileLayoutType.GetReportDefinitionLayouts();
			ctx.AddFieldEnumLookup(BestmixToken.Field_FileFormat, x => x.FileLayoutType, allowedReportDefinitionLayouts, allowNullInput: true).WithIsRequired(true).WithAllowNullInput(false);

			var domainType = BestmixDomainType.ReportDefinition;

			var deleteReportDefinitionFilePathCollection = BestmixToken.Button_RemoveEntities
				.WithParams(domainType.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization());
			// The collection is read each time it is needed, so removals that replace it are
			// reflected; absent settings leave nothing to select.

			// The selection is reset to the first entry of the freshly read collection.
			var deleteReportDefinitionFilePathCollectionCommand = CommandBuilder.CreateAsync(async o =>
			{
				// The current selection is removed through the report-definition file path API
				// function and is cleared only after that call completes.
				await Common.EntityIdBlobCollectionHelper.RemoveFromCollection(this, domainType, ApiFunction.RemoveIdsReportDefinitionFilePathObjectCollection, ctx.SelectedItems);
				ctx.SelectedItems.Clear();

				var reportDefinitionFilePaths = Entity?.Settings?.ReportDefinitionFilePathCollection;
				if (reportDefinitionFilePaths != null && reportDefinitionFilePaths.Any())
				{
					ctx.SelectedItems.Add(reportDefinitionFilePaths.First());
				}
			});

			ctx.ContextMenuItems = new NorrorelMenuItemCollection(
				new NorrorelMenuButton(deleteReportDefinitionFilePathCollection, NorrorelImage.Delete, deleteReportDefinitionFilePathCollectionCommand, () => HasAccessUpdate));

			ctx.DynamicItems = () => Entity.Settings.ReportDefinitionFilePathCollection;

			return ctx;
		}
	}
}
