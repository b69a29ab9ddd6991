/*
 * Builds the DairySim and ExESS settings forms as NorrorelFormContext objects bound to
 * ApplicationSettings. Each public method adds its fields first and assigns WorkingCopy as the
 * entity last. The ExESS form fetches folders and cross-reference tables through ApiClient and
 * filters them with the static predicates below. It then adds one lookup for each kind of table
 * through AddExessCrossReferenceField, which passes the matching subtype, property and id name to
 * AddCrossReferenceTableLookup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection.Metadata;
using System.Threading.Tasks;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Common
{
	public sealed partial class EditApplicationSettingsViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
	{
		/// <summary>
		/// Adds the title and the base fields, then awaits the cross-reference fields, so the
		/// fields appear in that order. The entity is set only after every field has been added.
		/// </summary>
		public async Task<NorrorelFormContext<ApplicationSettings>> GetApplicationSettingsForm()
		{
			var ctx = new NorrorelFormContext<ApplicationSettings>(this);
			ctx.AddFieldTitle(BestmixToken.Navigation_DairySim);
			AddDairySimBaseFields(ctx);
			await AddDairySimCrossReferenceFields(ctx);
			ctx.Entity = WorkingCopy;
			return ctx;
		}

		public async Task<NorrorelFormContext<ApplicationSettings>> GetExessSettingsForm()
		{
			var ctx = new NorrorelFormContext<ApplicationSettings>(this);
			// When ExessConnectorVisible is false, no fields are added, but the returned context
			// still gets WorkingCopy as its entity.
			if (ExessConnectorVisible)
			{
				ctx.AddFieldTitle(BestmixToken.Navigation_Exess);
				// The URL field accepts at most 256 characters.
				ctx.AddFieldText(BestmixToken.Field_Exess_Url, x => x.ExessConnectorUrl, DisplayWidth.Large, SetExessConnectorUrl, null)
					.WithMaxLength(256);
				ctx.AddFieldEnumLookup<ApplicationSettings, BestmixGhsVersion>(BestmixToken.Field_ExessConnector_GHSVersion, x => x.ExessConnectorGhsVersionName, BestmixGhsVersion.GetAll(), SetExessConnectorGhsVersionName, DisplayWidth.Medium, false);

				// Only library folders (IsExessFolder) are offered; the lookup filter below holds to
				// the same folder type.
				var folders = (await ApiClient.GetListObjects<ListFolder>(null, false)).Where(IsExessFolder);
				var folderFilter = new NorrorelFilter<ListFolder>(x => x.DomainTypeName, NorrorelFilterOperator.Equal, BestmixDomainType.Library.Name);
				ctx.AddFieldForeignKeyLookup<ApplicationSettings, ListFolder>(null, this, BestmixToken.Field_ExessConnector_FolderForText, x => x.ExessConnectorFolder, folders, folderFilter, null, SetExessConnectorFolder, false, false, null, false, false, null, false);

				ctx.AddFieldLabel(BestmixToken.Navigation_CrossReferences);
				// The tables are fetched once and narrowed to the four ExESS kinds. Each per-kind
				// Where is deferred, so its predicate is applied again whenever the lookup that
				// receives it enumerates the sequence.
				var crossReferenceTables = (await ApiClient.GetListObjects<ListCrossReferenceTable>(null, false)).Where(IsExessCrossReferenceTable);
				var ingredientCrossReferenceTables = crossReferenceTables.Where(IsIngredientCrossReferenceTable);
				var recipeCrossReferenceTables = crossReferenceTables.Where(IsRecipeCrossReferenceTable);
				var productMasterCrossReferenceTables = crossReferenceTables.Where(IsProductMasterCrossReferenceTable);
				var dataLanguageCrossReferenceTables = crossReferenceTables.Where(IsDataLanguageCrossReferenceTable);

				// Maps each token name to an action that adds that kind's lookup. The collection
				// initializer calls Add, so two equal token names would throw ArgumentException
				// here.
				var crossReferenceFields = new Dictionary<string, Action>
				{
					{ BestmixToken.Field_Ingredient.Name, () => AddExessCrossReferenceField(ctx, BestmixToken.Field_Ingredient, ingredientCrossReferenceTables) },
					{ BestmixToken.Field_Recipe.Name, () => AddExessCrossReferenceField(ctx, BestmixToken.Field_Recipe, recipeCrossReferenceTables) },
					{ BestmixToken.Field_ProductMaster.Name, () => AddExessCrossReferenceField(ctx, BestmixToken.Field_ProductMaster, productMasterCrossReferenceTables) },
					{ NorrorelTranslateToken.Field_Language.Name, () => AddExessCrossReferenceField(ctx, NorrorelTranslateToken.Field_Language, dataLanguageCrossReferenceTables) }
				};
				// Runs every stored action in enumeration order, which adds the four
				// cross-reference lookups to ctx.
				crossReferenceFields.Select(x => x.Value).ForEach(addField => addField());

				// The checkbox carries an information dialog command. Its tooltip is built from
				// the field's own token, and the dialog body uses the ingredient-prefix export
				// text.
				ctx.AddFieldCheckBox(BestmixToken.Field_UsePrefixesIngredients, x => x.ExessUsePrefixesForIngredient, SetExessUsePrefixesForIngredient)
					.WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(
						NorrorelImage.Information,
						BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_UsePrefixesIngredients),
						BestmixToken.Field_ExportingWithExESSIngredientsPrefixInfo,
						this));
			}

			// Reached on both branches, so the hidden-connector case also returns a context bound
			// to WorkingCopy.
			ctx.Entity = WorkingCopy;
			return ctx;
		}

		/// <summary>
		/// Same condition as the folderFilter built in GetExessSettingsForm: DomainTypeName must
		/// equal the Library domain type name.
		/// </summary>
		private static bool IsExessFolder(ListFolder folder) => folder.DomainTypeName == BestmixDomainType.Library.Name;

		/// <summary>
		/// Each per-kind predicate compares DomainSubTypeName with the Name of one
		/// BestmixCrossReferenceTableType, so a table matches at most one of the four kinds.
		/// </summary>
		private static bool IsIngredientCrossReferenceTable(ListCrossReferenceTable table) => table.DomainSubTypeName == BestmixCrossReferenceTableType.IngredientCrossReferenceTable.Name;

		private static bool IsRecipeCrossReferenceTable(ListCrossReferenceTable table) => table.DomainSubTypeName == BestmixCrossReferenceTableType.RecipeCrossReferenceTable.Name;

		private static bool IsProductMasterCrossReferenceTable(ListCrossReferenceTable table) => table.DomainSubTypeName == BestmixCrossReferenceTableType.ProductMasterCrossReferenceTable.Name;

		private static bool IsDataLanguageCrossReferenceTable(ListCrossReferenceTable table) => table.DomainSubTypeName == BestmixCrossReferenceTableType.DataLanguageCrossReferenceTable.Name;

		// The ExESS connector links four kinds of cross-reference tables.
		private static bool IsExessCrossReferenceTable(ListCrossReferenceTable table) =>
			IsIngredientCrossReferenceTable(table) || IsRecipeCrossReferenceTable(table) || IsProductMasterCrossReferenceTable(table) || IsDataLanguageCrossReferenceTable(table);

		/// <summary>
		/// Selects the subtype name, the settings property and the id name from fieldToken, and
		/// always passes the ExESS connector type. For example, Field_Recipe yields
		/// RecipeCrossReferenceTable, ExessConnectorCrossReferenceTables.RecipeCrossReference and
		/// "RecipeCrossReferenceId". Any token other than ingredient, recipe or product master
		/// falls through to the language branch.
		/// </summary>
		private void AddExessCrossReferenceField(NorrorelFormContext<ApplicationSettings> ctx, NorrorelTranslateToken fieldToken, IEnumerable<ListCrossReferenceTable> tables)
		{
			if (fieldToken == BestmixToken.Field_Ingredient)
				AddCrossReferenceTableLookup(ctx, tables, BestmixCrossReferenceTableType.IngredientCrossReferenceTable.Name, fieldToken, x => x.ExessConnectorCrossReferenceTables.IngredientCrossReference, "IngredientCrossReferenceId", BestmixConnectorType.ExESS.Name);
			else if (fieldToken == BestmixToken.Field_Recipe)
				AddCrossReferenceTableLookup(ctx, tables, BestmixCrossReferenceTableType.RecipeCrossReferenceTable.Name, fieldToken, x => x.ExessConnectorCrossReferenceTables.RecipeCrossReference, "RecipeCrossReferenceId", BestmixConnectorType.ExESS.Name);
			else if (fieldToken == BestmixToken.Field_ProductMaster)
				AddCrossReferenceTableLookup(ctx, tables, BestmixCrossReferenceTableType.ProductMasterCrossReferenceTable.Name, fieldToken, x => x.ExessConnectorCrossReferenceTables.ProductMasterCrossReference, "ProductMasterCrossReferenceId", BestmixConnectorType.ExESS.Name);
			else
				AddCrossReferenceTableLookup(ctx, tables, BestmixCrossReferenceTableType.DataLanguageCrossReferenceTable.Name, fieldToken, x => x.ExessConnectorCrossReferenceTables.LanguageCrossReference, "LanguageCrossReferenceId", BestmixConnectorType.ExESS.Name);
		}
	}
}
