/*
 * Builds the form for editing a layout component's composition settings, binding every field to a
 * property of Entity.LayoutSettingsComposition. Fields are added in display order as a declaration
 * set override, format choices, sorting levels, declaration and ingredient options, sublist
 * formatting, and allergen, origin and parameter blocks, ending with a processing aid switch.
 * Visibility and read-only state are passed as delegates over view-model properties such as
 * IsCompositionContinuousFormat, not as fixed values. Edit callbacks such as SetCompositionFormat
 * let changes run view-model logic. The entity is attached last through DynamicEntity, so the
 * fields resolve against whatever Entity returns when the delegate is called.
 */
using System.Linq.Expressions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.Security;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders;

namespace Bestmix.Frontend.ViewModels.Management.Labels
{
	public partial class LayoutComponentEditViewModel : EditViewModelBase<LayoutComponent>, IHasTabIndexValidation, IHasVersionLinkedToProduct, IHasIncludedProductionOrders
	{
		/// <summary>
		/// Field order in the context is display order, so adding fields one after another is what
		/// lays out the form. Nested fields are shown under a parent only by indentation
		/// (childIndent, grandchildIndent) and by sharing the parent's visibility predicate. No
		/// field is linked to another structurally.
		/// </summary>
		private INorrorelFormContext BuildCompositionParametersFormContext()
		{
			// minParams is the lower bound of both numeric spins. defaultParams fills the columns
			// spin in the same argument slot that maxParams fills for the parameters spin. The
			// columns spin therefore gets 1 and 10, while the parameters spin gets 1 and 50.
			int minParams = 1;
			int defaultParams = 10;
			int maxParams = 50;
			// Two indentation levels: 25 for children of a section and 50 (2 × 25) for fields
			// nested under a child label or lookup.
			int childIndent = 25;
			int grandchildIndent = 2 * childIndent;

			// The context gets null here, and the entity is supplied at the end through
			// DynamicEntity instead.
			NorrorelFormContext<LayoutComponent> context = new(null);

			// The lookup's rows come from a lambda over AllDeclarationSets, so the set list is
			// read when the lookup asks for it rather than captured now.
			NorrorelGridContext<ListDeclarationSet> declarationSetGridContext = base.GridContextBuilder.CreateLookupEditContext<ListDeclarationSet>(() => AllDeclarationSets);
			// A chained assignment sets all three hiding flags to true in one statement.
			declarationSetGridContext.HideEntitiesBlockedBySecurity = declarationSetGridContext.HideLookupEditValueWhenNoPermission = declarationSetGridContext.HideSystemEntities = true;

			// SetOverwriteDeclarationSet is passed as onFieldUserEdited, so it runs when the user
			// edits this lookup.
			context.AddFieldLookupedit<ListDeclarationSet>(
				BestmixToken.Field_OverwriteDeclarationSetWith,
				x => x.LayoutSettingsComposition.OverwriteDeclarationSet,
				declarationSetGridContext,
				DisplayWidth.Auto,
				onFieldUserEdited: SetOverwriteDeclarationSet);

			// SetCompositionFormat runs on change. The next five fields are gated by
			// IsCompositionContinuousFormat and the two after them by IsCompositionColumnsFormat,
			// so this lookup decides which group shows.
			context.AddFieldEnumLookup(
				BestmixToken.Field_Format,
				x => x.LayoutSettingsComposition.Format,
				NorrorelEnum.GetAll<LayoutComponentFormat>(),
				SetCompositionFormat, DisplayWidth.Auto);

			// Continuous-format group: start text, delimiter, end delimiter, end character and
			// field order all share childIndent and the same visibility predicate. Changing that
			// predicate shows or hides them together.
			context.AddFieldMultiLanguage(
				BestmixToken.Field_StartText,
				x => x.LayoutSettingsComposition.StartText)
				.WithIndentation(childIndent)
				.WithDynamicIsVisible(() => IsCompositionContinuousFormat);

			context.AddFieldText(
				BestmixToken.Field_Delimiter,
				x => x.LayoutSettingsComposition.Delimiter)
				.WithIndentation(childIndent)
				.WithDynamicIsVisible(() => IsCompositionContinuousFormat);
			context.AddFieldMultiLanguage(
				BestmixToken.Field_EndDelimiter,
				x => x.LayoutSettingsComposition.EndDelimiter)
				.WithIndentation(childIndent)
				.WithDynamicIsVisible(() => IsCompositionContinuousFormat);

			context.AddFieldText(
				BestmixToken.Field_EndCharacter,
				x => x.LayoutSettingsComposition.EndCharacter)
				.WithIndentation(childIndent)
				.WithDynamicIsVisible(() => IsCompositionContinuousFormat);

			// false is passed to WithIsOneWayBinding here, as it is on every enum lookup in this
			// form that has a null edit callback. The lookups with callbacks do not make this
			// call.
			context.AddFieldEnumLookup(
				BestmixToken.Field_FieldOrder,
				x => x.LayoutSettingsComposition.FieldOrder,
				NorrorelEnum.GetAll<LayoutComponentFieldOrder>(), null, DisplayWidth.Auto)
				.WithIndentation(childIndent)
				.WithDynamicIsVisible(() => IsCompositionContinuousFormat)
				.WithIsOneWayBinding(false);

			// Columns spin ranges from 1 to 10 and is shown only for the columns format, together
			// with the separate-language-columns checkbox below.
			context.AddFieldNumericSpin(
				BestmixToken.Field_NumberOfColumns,
				x => x.LayoutSettingsComposition.NumberOfColumns,
				DisplayWidth.Small,
				minParams,
				defaultParams,
				1)
				.WithIndentation(childIndent)
				.WithDynamicIsVisible(() => IsCompositionColumnsFormat);

			// OnSeparateLanguageColumnsChanged is passed as this checkbox's change callback.
			context.AddFieldCheckBox(
				BestmixToken.Field_SeparateLanguageColumns,
				x => x.LayoutSettingsComposition.SeparateLanguageColumns,
				OnSeparateLanguageColumnsChanged)
				.WithIndentation(childIndent)
				.WithDynamicIsVisible(() => IsCompositionColumnsFormat);

			// The sorting section has no visibility predicates, so Level1 and Level2 with their
			// ascending checkboxes are shown whatever the format. Each ascending checkbox sits at
			// grandchildIndent under its level.
			context.AddFieldLabel(BestmixToken.Field_SortingOptions);

			context.AddFieldEnumLookup(
				BestmixToken.Field_Level1,
				x => x.LayoutSettingsComposition.Level1,
				NorrorelEnum.GetAll<LayoutComponentSortingOrder>(), null, DisplayWidth.Auto)
				.WithIndentation(childIndent)
				.WithIsOneWayBinding(false);
			context.AddFieldCheckBox(
				BestmixToken.Field_Ascending,
				x => x.LayoutSettingsComposition.Level1Ascending)
				.WithIndentation(grandchildIndent);

			context.AddFieldEnumLookup(
				BestmixToken.Field_Level2,
				x => x.LayoutSettingsComposition.Level2,
				NorrorelEnum.GetAll<LayoutComponentSortingOrder>(), null, DisplayWidth.Auto)
				.WithIndentation(childIndent)
				.WithIsOneWayBinding(false);
			context.AddFieldCheckBox(
				BestmixToken.Field_Ascending,
				x => x.LayoutSettingsComposition.Level2Ascending)
				.WithIndentation(grandchildIndent);

			// SetCompositionDeclareAs runs on change. The two fields that follow are gated by
			// IsDeclarationIngredientsAndCategoriesFormatEnabled and
			// IsCompositionSplitCategoryVisible respectively.
			context.AddFieldEnumLookup(
				BestmixToken.Field_DeclareAs,
				x => x.LayoutSettingsComposition.DeclareAs,
				NorrorelEnum.GetAll<LayoutComponentDeclareAs>(),
				SetCompositionDeclareAs, DisplayWidth.Auto);

			// The declaration format lookup has its own edit callback,
			// SetDeclarationIngredientsAndCategoriesFormat.
			context.AddFieldEnumLookup(
				BestmixToken.UiLabel_Declaration,
				x => x.LayoutSettingsComposition.DeclarationIngredientsAndCategoriesFormat,
				NorrorelEnum.GetAll<LayoutComponentDeclarationIngredientsAndCategoriesFormat>(),
				SetDeclarationIngredientsAndCategoriesFormat, DisplayWidth.Auto)
				.WithIndentation(childIndent)
				.WithDynamicIsVisible(() => IsDeclarationIngredientsAndCategoriesFormatEnabled);

			context.AddFieldCheckBox(
				BestmixToken.Field_SplitCategory,
				x => x.LayoutSettingsComposition.SplitCategory)
				.WithIndentation(childIndent)
				.WithDynamicIsVisible(() => IsCompositionSplitCategoryVisible);

			// Ingredient description lookup at top level, with SetCompositionIngredientDescription
			// as its edit callback.
			context.AddFieldEnumLookup(
				BestmixToken.Field_IngredientDescription,
				x => x.LayoutSettingsComposition.IngredientDescriptionName,
				NorrorelEnum.GetAll<LayoutComponentIngredientDescription>(),
				SetCompositionIngredientDescription, DisplayWidth.Auto);

			// The category sublist block and the product sublist block after it carry no
			// visibility predicate. Their start character, delimiter, end delimiter, end character
			// and field order are always on the form at childIndent.
			context.AddFieldLabel(BestmixToken.Field_FormatSublistCategory);

			context.AddFieldText(
				BestmixToken.Field_StartCharacter,
				x => x.LayoutSettingsComposition.SublistStartCharacter)
				.WithIndentation(childIndent);
			context.AddFieldText(
				BestmixToken.Field_Delimiter,
				x => x.LayoutSettingsComposition.SublistDelimiter)
				.WithIndentation(childIndent);
			context.AddFieldMultiLanguage(
				BestmixToken.Field_EndDelimiter,
				x => x.LayoutSettingsComposition.SublistEndDelimiter)
				.WithIndentation(childIndent);
			context.AddFieldText(
				BestmixToken.Field_EndCharacter,
				x => x.LayoutSettingsComposition.SublistEndCharacter)
				.WithIndentation(childIndent);

			context.AddFieldEnumLookup(
				BestmixToken.Field_FieldOrder,
				x => x.LayoutSettingsComposition.SublistFieldOrder,
				NorrorelEnum.GetAll<LayoutComponentFieldOrder>(), null, DisplayWidth.Auto)
				.WithIndentation(childIndent)
				.WithIsOneWayBinding(false);

			// Same five fields as the category sublist, bound to the SublistProduct properties.
			context.AddFieldLabel(BestmixToken.Field_FormatSublistProduct);
			context.AddFieldText(
				BestmixToken.Field_StartCharacter,
				x => x.LayoutSettingsComposition.SublistProductStartCharacter)
				.WithIndentation(childIndent);
			context.AddFieldText(
				BestmixToken.Field_Delimiter,
				x => x.LayoutSettingsComposition.SublistProductDelimiter)
				.WithIndentation(childIndent);
			context.AddFieldMultiLanguage(
				BestmixToken.Field_EndDelimiter,
				x => x.LayoutSettingsComposition.SublistProductEndDelimiter)
				.WithIndentation(childIndent);
			context.AddFieldText(
				BestmixToken.Field_EndCharacter,
				x => x.LayoutSettingsComposition.SublistProductEndCharacter)
				.WithIndentation(childIndent);
			context.AddFieldEnumLookup(
				BestmixToken.Field_FieldOrder,
				x => x.LayoutSettingsComposition.SublistProductFieldOrder,
				NorrorelEnum.GetAll<LayoutComponentFieldOrder>(), null, DisplayWidth.Auto)
				.WithIndentation(childIndent)
				.WithIsOneWayBinding(false);

			// SetPrintAllergens runs on toggle. Most allergen fields below are gated by
			// IsPrintAllergensEnabled, but the format lookup and the start/end character fields
			// use their own predicates.
			context.AddFieldCheckBox(
				BestmixToken.Field_PrintAllergens,
				x => x.LayoutSettingsComposition.PrintAllergens,
				SetPrintAllergens);

			// This read-only predicate is shared by the allergen, origin and parameter format
			// lookups, so all three become read-only or editable together.
			context.AddFieldEnumLookup(
				BestmixToken.Field_FormatAllergens,
				x => x.LayoutSettingsComposition.FormatAllergensName,
				NorrorelEnum.GetAll<LayoutComponentFormat>(),
				SetAllergensInCompositionFormat, DisplayWidth.Auto)
				.WithDynamicIsVisible(() => IsFormatAllergensVisible)
				.WithDynamicIsReadOnly(() => IsAllergensOriginsAndParametersFormatFieldReadOnly)
				.WithIndentation(childIndent);

			context.AddFieldLabel(BestmixToken.Field_FormatSublistAllergens)
				.WithIndentation(childIndent)
				.WithDynamicIsVisible(() => IsPrintAllergensEnabled);

			// Start and end character use IsAllergensStartAndEndCharacterVisible, so they can be
			// hidden while start text, delimiter and end delimiter stay visible under
			// IsPrintAllergensEnabled.
			context.AddFieldText(
				BestmixToken.Field_StartCharacter,
				x => x.LayoutSettingsComposition.AllergenStartCharacter)
				.WithIndentation(grandchildIndent)
				.WithDynamicIsVisible(() => IsAllergensStartAndEndCharacterVisible);
			context.AddFieldMultiLanguage(
				BestmixToken.Field_StartText,
				x => x.LayoutSettingsComposition.AllergenStartText)
				.WithIndentation(grandchildIndent)
				.WithDynamicIsVisible(() => IsPrintAllergensEnabled);
			context.AddFieldText(
				BestmixToken.Field_Delimiter,
				x => x.LayoutSettingsComposition.AllergenDelimiter)
				.WithIndentation(grandchildIndent)
				.WithDynamicIsVisible(() => IsPrintAllergensEnabled);
			context.AddFieldMultiLanguage(
				BestmixToken.Field_EndDelimiter,
				x => x.LayoutSettingsComposition.AllergenEndDelimiter)
				.WithIndentation(grandchildIndent)
				.WithDynamicIsVisible(() => IsPrintAllergensEnabled);
			context.AddFieldText(
				BestmixToken.Field_EndCharacter,
				x => x.LayoutSettingsComposition.AllergenEndCharacter)
				.WithIndentation(grandchildIndent)
				.WithDynamicIsVisible(() => IsAllergensStartAndEndCharacterVisible);

			// Allergen description lookup with no edit callback, so it also turns off one-way
			// binding.
			context.AddFieldEnumLookup(
				BestmixToken.Field_AllergenDescription,
				x => x.LayoutSettingsComposition.AllergenDescriptionName,
				NorrorelEnum.GetAll<BestmixAllergenDescription>(), null, DisplayWidth.Auto)
				.WithIndentation(childIndent)
				.WithIsOneWayBinding(false)
				.WithDynamicIsVisible(() => IsPrintAllergensEnabled);

			// Font style label followed by bold, underline, italic and capital checkboxes. All are
			// at grandchildIndent and gated by IsPrintAllergensEnabled.
			context.AddFieldLabel(BestmixToken.Field_FontStyle)
				.WithIndentation(childIndent)
				.WithDynamicIsVisible(() => IsPrintAllergensEnabled);
			context.AddFieldCheckBox(
				BestmixToken.Field_Bold,
				x => x.LayoutSettingsComposition.AllergensInBold)
				.WithDynamicIsVisible(() => IsPrintAllergensEnabled)
				.WithIndentation(grandchildIndent);
			context.AddFieldCheckBox(
				BestmixToken.Field_Underline,
				x => x.LayoutSettingsComposition.AllergensUnderlined)
				.WithDynamicIsVisible(() => IsPrintAllergensEnabled)
				.WithIndentation(grandchildIndent);
			context.AddFieldCheckBox(
				BestmixToken.Field_Italic,
				x => x.LayoutSettingsComposition.AllergensInItalic)
				.WithDynamicIsVisible(() => IsPrintAllergensEnabled)
				.WithIndentation(grandchildIndent);
			context.AddFieldCheckBox(
				BestmixToken.Field_Capital,
				x => x.LayoutSettingsComposition.AllergensCapitalized)
				.WithDynamicIsVisible(() => IsPrintAllergensEnabled)
				.WithIndentation(grandchildIndent);

			// The origins block mirrors the allergen block. SetPrintOrigins toggles it, the format
			// lookup uses IsFormatOriginsVisible, start and end character use
			// IsOriginsStartAndEndCharacterVisible, and the rest use IsPrintOriginsEnabled.
			context.AddFieldCheckBox(
				BestmixToken.Field_PrintOrigins,
				x => x.LayoutSettingsComposition.PrintOrigins,
				SetPrintOrigins);

			// SetOriginsFormat runs on change, and read-only state comes from the shared format
			// predicate.
			context.AddFieldEnumLookup(
				BestmixToken.Field_FormatOrigins,
				x => x.LayoutSettingsComposition.FormatOriginsName,
				NorrorelEnum.GetAll<LayoutComponentFormat>(),
				SetOriginsFormat, DisplayWidth.Auto)
				.WithDynamicIsVisible(() => IsFormatOriginsVisible)
				.WithDynamicIsReadOnly(() => IsAllergensOriginsAndParametersFormatFieldReadOnly)
				.WithIndentation(childIndent);

			context.AddFieldLabel(BestmixToken.Field_FormatSubListOrigins)
				.WithIndentation(childIndent)
				.WithDynamicIsVisible(() => IsPrintOriginsEnabled);
			context.AddFieldText(
				BestmixToken.Field_StartCharacter,
				x => x.LayoutSettingsComposition.OriginStartCharacter)
				.WithIndentation(grandchildIndent)
				.WithDynamicIsVisible(() => IsOriginsStartAndEndCharacterVisible);
			context.AddFieldMultiLanguage(
				BestmixToken.Field_StartText,
				x => x.LayoutSettingsComposition.OriginStartText)
				.WithIndentation(grandchildIndent)
				.WithDynamicIsVisible(() => IsPrintOriginsEnabled);
			context.AddFieldText(
				BestmixToken.Field_Delimiter,
				x => x.LayoutSettingsComposition.OriginDelimiter)
				.WithIndentation(grandchildIndent)
				.WithDynamicIsVisible(() => IsPrintOriginsEnabled);
			context.AddFieldMultiLanguage(
				BestmixToken.Field_EndDelimiter,
				x => x.LayoutSettingsComposition.OriginEndDelimiter)
				.WithIndentation(grandchildIndent)
				.WithDynamicIsVisible(() => IsPrintOriginsEnabled);
			context.AddFieldText(
				BestmixToken.Field_EndCharacter,
				x => x.LayoutSettingsComposition.OriginEndCharacter)
				.WithIndentation(grandchildIndent)
				.WithDynamicIsVisible(() => IsOriginsStartAndEndCharacterVisible);
			// Origin description lookup with no edit callback, gated by IsPrintOriginsEnabled.
			context.AddFieldEnumLookup(
				BestmixToken.Field_OriginDescription,
				x => x.LayoutSettingsComposition.OriginDescriptionName,
				NorrorelEnum.GetAll<BestmixOriginDescription>(), null, DisplayWidth.Auto)
				.WithIndentation(childIndent)
				.WithIsOneWayBinding(false)
				.WithDynamicIsVisible(() => IsPrintOriginsEnabled);

			// The parameters block follows the same pattern with SetPrintParameters. It also has a
			// number-of-parameters spin and no description lookup.
			context.AddFieldCheckBox(
				BestmixToken.Field_PrintParameters,
				x => x.LayoutSettingsComposition.PrintParameters,
				SetPrintParameters);

			context.AddFieldEnumLookup(
				BestmixToken.Field_FormatParameters,
				x => x.LayoutSettingsComposition.FormatParametersName,
				NorrorelEnum.GetAll<LayoutComponentFormat>(),
				SetParametersFormat, DisplayWidth.Auto)
				.WithDynamicIsVisible(() => IsFormatParametersVisible)
				.WithDynamicIsReadOnly(() => IsAllergensOriginsAndParametersFormatFieldReadOnly)
				.WithIndentation(childIndent);

			// Parameters spin ranges from 1 to 50 and calls OnNumberOfParametersSet. It is shown
			// only when IsParametersColumnsFormat holds, not under IsPrintParametersEnabled like
			// the sublist fields.
			context.AddFieldNumericSpin(
				BestmixToken.Field_NumberOfParameters,
				x => x.LayoutSettingsComposition.NumberOfParameters,
				DisplayWidth.Small,
				minParams,
				maxParams,
				1,
				true,
				null,
				OnNumberOfParametersSet)
				.WithIndentation(childIndent)
				.WithDynamicIsVisible(() => IsParametersColumnsFormat);

			context.AddFieldLabel(BestmixToken.Field_FormatSubListParameters)
				.WithIndentation(childIndent)
				.WithDynamicIsVisible(() => IsPrintParametersEnabled);
			// Start and end character are gated by IsParametersStartAndEndCharacterVisible, apart
			// from the other parameter sublist fields.
			context.AddFieldText(
				BestmixToken.Field_StartCharacter,
				x => x.LayoutSettingsComposition.ParameterStartCharacter)
				.WithIndentation(grandchildIndent)
				.WithDynamicIsVisible(() => IsParametersStartAndEndCharacterVisible);
			context.AddFieldMultiLanguage(
				BestmixToken.Field_StartText,
				x => x.LayoutSettingsComposition.ParameterStartText)
				.WithIndentation(grandchildIndent)
				.WithDynamicIsVisible(() => IsPrintParametersEnabled);
			context.AddFieldText(
				BestmixToken.Field_Delimiter,
				x => x.LayoutSettingsComposition.ParameterDelimiter)
				.WithIndentation(grandchildIndent)
				.WithDynamicIsVisible(() => IsPrintParametersEnabled);
			context.AddFieldMultiLanguage(
				BestmixToken.Field_EndDelimiter,
				x => x.LayoutSettingsComposition.ParameterEndDelimiter)
				.WithIndentation(grandchildIndent)
				.WithDynamicIsVisible(() => IsPrintParametersEnabled);
			context.AddFieldText(
				BestmixToken.Field_EndCharacter,
				x => x.LayoutSettingsComposition.ParameterEndCharacter)
				.WithIndentation(grandchildIndent)
				.WithDynamicIsVisible(() => IsParametersStartAndEndCharacterVisible);

			// SetApplyProcessingAid runs on toggle. An information dialog command is attached that
			// receives this view model along with a title token and a text token.
			context.AddFieldCheckBox(
				BestmixToken.Field_ApplyProcessingAid,
				x => x.LayoutSettingsComposition.ApplyProcessingAid,
				SetApplyProcessingAid)
				.WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(
					BestmixImage.LayoutComponent,
					BestmixToken.UiLabel_ApplyProcessingAidInformationTitle,
					BestmixToken.UiLabel_ApplyProcessingAidInformation,
					this));

			// Set last so that all fields bound above read and write whatever Entity returns when
			// the form evaluates the delegate.
			context.DynamicEntity = () => Entity;
			return context;
		}
	}
}
