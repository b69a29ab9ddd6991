/*
 * Builds the UpH prediction section of the application settings dialog and binds it to
 * WorkingCopy. The section has a title, an environment picker and three lookup editors: nutrient
 * cross-reference tables, research libraries and unit systems. The lookup lists are loaded from
 * the API while the form is built. Each editor's change handler writes the chosen item's Id into
 * WorkingCopy. The three lookups start read-only when no environment is set, and the environment
 * handler toggles them later through SetUpHPredictionFieldsReadOnly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Helpers;
using Norrorel.Framework.Frontend.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Bestmix.Domain;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Caliburn.Micro;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Common
{
	public sealed partial class EditApplicationSettingsViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
	{
		/// <summary>
		/// The three API reads are awaited one after another, so the context is returned only after
		/// every lookup list has loaded. Each lookup's initial read-only state is taken from
		/// WorkingCopy's environment at build time.
		/// </summary>
		public async Task<NorrorelFormContext<ApplicationSettings>> CreateNorrorelFormContextAsync()
		{
			NorrorelFormContext<ApplicationSettings> ctx = new NorrorelFormContext<ApplicationSettings>(this);

			ctx.AddFieldTitle(BestmixToken.Navigation_UpHPrediction);

			// The change callback captures ctx so the handler can lock or unlock the other fields
			// on this same form context.
			ctx.AddFieldEnumLookup(
				BestmixApplicationSettingKey.UpHPredictionEnvironment.TranslateToken
				, x => x.UpHPredictionEnvironment
				, BestmixUpHPredictionEnvironment.GetAll()
				, async key => await UpHPredictionEnvironmentChanged(ctx, key)
				, DisplayWidth._300px
			);


			// The server filters on DomainSubTypeName, so only nutrient cross-reference tables
			// reach the lookup.
			IEnumerable<ListCrossReferenceTable> crossRefs = await ApiClient.GetListObjects<ListCrossReferenceTable>(
				ApiFilter.ForField(nameof(ListCrossReferenceTable.DomainSubTypeName), BestmixCrossReferenceTableType.NutrientCrossReferenceTable)
				, false
			);

			var grCrossRef = GridContextBuilder
				.CreateLookupEditContext(crossRefs);

			ctx.AddFieldLookupedit(
					BestmixToken.Field_EntityCrossReferences.WithParams(BestmixToken.Field_Nutrient)
					, x => x.UpHPredictionNutrientCrossReference
					, grCrossRef
					, DisplayWidth._300px
					, async p => await UpHPredictionNutrientCrossReferenceChanged(p)
				)
				.WithIsReadOnly(WorkingCopy.UpHPredictionEnvironment.IsNullOrEmpty())
				.WithInformationTokenDialogCommand(
					FieldInformationDialogViewModel.CreateDialogCommand(
						BestmixImage.Connectors
						, BestmixToken.Tooltip_FieldInformation.WithParams(
							BestmixToken.Field_EntityCrossReferences.WithParams(BestmixToken.Field_Nutrient)
						)
						, BestmixToken.UiLabel_UpHPrediction_NutrientCrossReference
						, this
					)
				);

			IEnumerable<ListLibrary> libraries = await ApiClient.GetListObjects<ListLibrary>();

			// Unlike the cross-reference query, libraries are fetched unfiltered and narrowed here
			// on the client to the research subtype.
			var libs = libraries.Where(x => x.DomainSubTypeName == BestmixLibraryType.Research.Name);
			var grLibrary = GridContextBuilder
				.CreateLookupEditContext(libs);

			ctx.AddFieldLookupedit(
					BestmixToken.Field_UpHPrediction_LibraryItem
					, x => x.UpHPredictionLibraryItem
					, grLibrary
					, DisplayWidth._300px
					, async p => await UpHPredictionLibraryChanged(p)
				)
				.WithIsReadOnly(WorkingCopy.UpHPredictionEnvironment.IsNullOrEmpty())
				.WithInformationTokenDialogCommand(
					FieldInformationDialogViewModel.CreateDialogCommand(
						BestmixImage.Connectors
						, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_UpHPrediction_LibraryItem)
						, BestmixToken.UiLabel_UpHPrediction_LibraryItem
						, this
					)
				);

			// Unit systems are offered without any filtering.
			IList<ListUnitSystem> unitSystems = await ApiClient.GetListObjects<ListUnitSystem>();
			var grUnitSys = GridContextBuilder
				.CreateLookupEditContext(unitSystems);
			ctx.AddFieldLookupedit(
					BestmixToken.Field_UpHPrediction_UnitSystem
					, x => x.UpHPredictionUnitSystem
					, grUnitSys
					, DisplayWidth._300px
					, async p => await UpHPredictionUnitSystemChanged(p)
				)
				.WithIsReadOnly(WorkingCopy.UpHPredictionEnvironment.IsNullOrEmpty())
				.WithInformationTokenDialogCommand(
					FieldInformationDialogViewModel.CreateDialogCommand(
						BestmixImage.Connectors
						, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_UpHPrediction_UnitSystem)
						, BestmixToken.UiLabel_UpHPrediction_UnitSystem
						, this
					)
				);

			// Binding WorkingCopy makes the property selectors above (x => x.UpHPrediction...)
			// resolve against the dialog's working copy.
			ctx.Entity = WorkingCopy;

			return ctx;
		}

		/// <summary>
		/// An empty environment locks the dependent fields and clears their Ids, like the other
		/// connector environments.
		/// </summary>
		private Task UpHPredictionEnvironmentChanged(NorrorelFormContext<ApplicationSettings> ctx, string environment)
		{
			// The environment is stored before the lock state is applied. A null or empty value
			// yields true, so the dependent lookups become read-only.
			WorkingCopy.UpHPredictionEnvironment = environment;
			SetUpHPredictionFieldsReadOnly(ctx, environment.IsNullOrEmpty());
			return Task.CompletedTask;
		}

		private Task UpHPredictionNutrientCrossReferenceChanged(ListCrossReferenceTable crossReferenceTable)
		{
			// When the lookup is cleared, a null item stores a null Id instead of throwing.
			WorkingCopy.UpHPredictionNutrientCrossReferenceId = crossReferenceTable?.Id;
			return Task.CompletedTask;
		}

		private Task UpHPredictionLibraryChanged(ListLibrary library)
		{
			// This follows the same null-to-null Id rule as the cross-reference handler.
			WorkingCopy.UpHPredictionLibraryItemId = library?.Id;
			return Task.CompletedTask;
		}

		private Task UpHPredictionUnitSystemChanged(ListUnitSystem unitSystem)
		{
			// This follows the same null-to-null Id rule. A cleared unit system leaves
			// UpHPredictionUnitSystemId null.
			WorkingCopy.UpHPredictionUnitSystemId = unitSystem?.Id;
			return Task.CompletedTask;
		}
	}
}
