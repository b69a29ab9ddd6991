/*
 * Applies edits to a label layout component's composition settings. Each setter writes its value
 * into LayoutSettingsComposition, adjusts the settings that depend on it, and raises
 * property-change notifications so the bound visibility, read-only and format flags are re-read.
 * Allergen and origin format choices add or remove a single entry in the shared ColumnOrders
 * collection through AddOrRemoveColumnOrderForType. Parameters get numbered columns through
 * OnNumberOfParametersSet. Both paths end by resequencing the composition column-order grid. When
 * the declaration settings make the three formats read-only, the setters force all of them to
 * continuous. A form context built here binds the value-settings fields to the handlers below.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders;
using Caliburn.Micro;
using Bestmix.Domain.DomainTypes;
using System.Linq.Dynamic.Core;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using System.Linq;

namespace Bestmix.Frontend.ViewModels.Management.Labels
{
	public partial class LayoutComponentEditViewModel :
		EditViewModelBase<LayoutComponent>,
		IHasTabIndexValidation,
		IHasVersionLinkedToProduct,
		IHasIncludedProductionOrders
	{

		/// <summary>
		/// Stores the selected set's id, or null when the selection is cleared. Only a real
		/// selection awaits the declaration-set handler and then clears the alternative set, in
		/// that order. The read-only flag is re-announced in both cases.
		/// </summary>
		private async Task SetOverwriteDeclarationSet(ListDeclarationSet declarationSet)
		{
			LayoutSettingsComposition.OverwriteDeclarationSetId = declarationSet?.Id;
			if (declarationSet != null)
			{
				await CompositionDeclarationSetSelected(declarationSet);
				await CompositionAlternativeSetSelected(null);
			}
			NotifyOfPropertyChange(() => ArePreviewDeclarationFieldsReadOnly);
		}


		/// <summary>
		/// Switching separate language columns on forces allergens, origins and parameters to
		/// continuous and resets the parameter count to 1. Switching it off leaves the formats as
		/// they are.
		/// </summary>
		private Task OnSeparateLanguageColumnsChanged(bool separateLanguageColumns)
		{
			LayoutSettingsComposition.SeparateLanguageColumns = separateLanguageColumns;
			if (separateLanguageColumns)
			{
				// The format names are assigned directly rather than through their setters, so
				// ColumnOrders only changes through the OnNumberOfParametersSet(0) call below,
				// which strips every positioned parameter column.
				LayoutSettingsComposition.FormatAllergensName = LayoutComponentFormat.Continuous.Name;
				LayoutSettingsComposition.FormatOriginsName = LayoutComponentFormat.Continuous.Name;
				LayoutSettingsComposition.FormatParametersName = LayoutComponentFormat.Continuous.Name;
				LayoutSettingsComposition.NumberOfParameters = 1;
				OnNumberOfParametersSet(0);
			}
			NotifyOfPropertyChange(() => IsAllergensOriginsAndParametersFormatFieldReadOnly);
			NotifyOfPropertyChange(() => IsAllergensInCompositionContinuousFormat);
			NotifyOfPropertyChange(() => IsAllergensStartAndEndCharacterVisible);
			NotifyOfPropertyChange(() => IsOriginsContinuousFormat);
			NotifyOfPropertyChange(() => IsOriginsStartAndEndCharacterVisible);
			NotifyOfPropertyChange(() => IsParametersContinuousFormat);
			NotifyOfPropertyChange(() => IsParametersStartAndEndCharacterVisible);
			NotifyOfPropertyChange(() => IsParametersColumnsFormat);
			return Task.CompletedTask;
		}

		/// <summary>
		/// Turning printing on while the composition is continuous forces the allergen format to
		/// continuous. The column-order call then adds an allergen column only when the format is
		/// Columns and printing is on. In every other case it removes any allergen column, matched
		/// by its translated name.
		/// </summary>
		private Task SetPrintAllergens(bool printAllergens)
		{
			LayoutSettingsComposition.PrintAllergens = printAllergens;
			if (printAllergens && IsCompositionContinuousFormat)
			{
				LayoutSettingsComposition.FormatAllergensName = LayoutComponentFormat.Continuous.Name;
			}
			AddOrRemoveColumnOrderForType(LayoutSettingsComposition.FormatAllergensName, BestmixDomainType.Allergen.TranslateToken.TokenTranslatedValue, printAllergens);
			NotifyOfPropertyChange(() => IsPrintAllergensEnabled);
			NotifyOfPropertyChange(() => IsFormatAllergensVisible);
			NotifyOfPropertyChange(() => IsAllergensInCompositionContinuousFormat);
			NotifyOfPropertyChange(() => IsAllergensStartAndEndCharacterVisible);
			return Task.CompletedTask;
		}

		/// <summary>
		/// Same pattern as the allergen setter, applied to the origin format and the origin column.
		/// </summary>
		private Task SetPrintOrigins(bool printOrigins)
		{
			LayoutSettingsComposition.PrintOrigins = printOrigins;
			if (printOrigins && IsCompositionContinuousFormat)
			{
				LayoutSettingsComposition.FormatOriginsName = LayoutComponentFormat.Continuous.Name;
			}
			AddOrRemoveColumnOrderForType(LayoutSettingsComposition.FormatOriginsName, BestmixDomainType.Origin.TranslateToken.TokenTranslatedValue, printOrigins);
			NotifyOfPropertyChange(() => IsPrintOriginsEnabled);
			NotifyOfPropertyChange(() => IsFormatOriginsVisible);
			NotifyOfPropertyChange(() => IsOriginsContinuousFormat);
			NotifyOfPropertyChange(() => IsOriginsStartAndEndCharacterVisible);
			return Task.CompletedTask;
		}

		/// <summary>
		/// PrintParameters is assigned first because OnNumberOfParametersSet returns early when
		/// parameters are not printed and a nonzero count is requested. A count of 0 still gets
		/// through, so the columns can be removed.
		/// </summary>
		private Task SetPrintParameters(bool printParameters)
		{
			LayoutSettingsComposition.PrintParameters = printParameters;
			if (printParameters && IsCompositionContinuousFormat)
			{
				LayoutSettingsComposition.FormatParametersName = LayoutComponentFormat.Continuous.Name;
			}
			// Turning printing off in Columns format stores a count of 1 but passes 0, which
			// removes every positioned parameter column. Turning it on passes 1, which adds a
			// "Parameter 1" column when none exists.
			if (!printParameters && LayoutSettingsComposition.FormatParametersName == LayoutComponentFormat.Columns.Name)
			{
				LayoutSettingsComposition.NumberOfParameters = 1;
				OnNumberOfParametersSet(0);
			}
			if (printParameters && LayoutSettingsComposition.FormatParametersName == LayoutComponentFormat.Columns.Name)
			{
				OnNumberOfParametersSet(1);
			}
			NotifyOfPropertyChange(() => IsPrintParametersEnabled);
			NotifyOfPropertyChange(() => IsFormatParametersVisible);
			NotifyOfPropertyChange(() => IsParametersContinuousFormat);
			NotifyOfPropertyChange(() => IsParametersStartAndEndCharacterVisible);
			NotifyOfPropertyChange(() => IsParametersColumnsFormat);
			return Task.CompletedTask;
		}

		private Task SetApplyProcessingAid(bool arg)
		{
			LayoutSettingsComposition.ApplyProcessingAid = arg;
			return Task.CompletedTask;
		}

		/// <summary>
		/// The format is stored before IsDeclarationIngredientsAndCategoriesFormatEnabled is read.
		/// Each format change resets the declaration format to BetweenStartAndEndCharacter when
		/// that flag is true and to null otherwise, so any earlier choice is discarded.
		/// </summary>
		private Task SetCompositionFormat(string format)
		{
			LayoutSettingsComposition.Format = format;
			LayoutSettingsComposition.DeclarationIngredientsAndCategoriesFormat = IsDeclarationIngredientsAndCategoriesFormatEnabled
				? LayoutComponentDeclarationIngredientsAndCategoriesFormat.BetweenStartAndEndCharacter.Name
				: null;
			NotifyOfPropertyChange(() => IsCompositionContinuousFormat);
			NotifyOfPropertyChange(() => IsCompositionColumnsFormat);
			NotifyOfPropertyChange(() => IsCompositionColumnOrderGridVisible);
			NotifyOfPropertyChange(() => IsDeclarationIngredientsAndCategoriesFormatEnabled);
			NotifyOfPropertyChange(() => IsFormatAllergensVisible);
			NotifyOfPropertyChange(() => IsFormatOriginsVisible);
			NotifyOfPropertyChange(() => IsFormatParametersVisible);
			NotifyOfPropertyChange(() => IsParametersColumnsFormat);
			NotifyOfPropertyChange(() => IsAllergensStartAndEndCharacterVisible);
			NotifyOfPropertyChange(() => IsOriginsStartAndEndCharacterVisible);
			NotifyOfPropertyChange(() => IsParametersStartAndEndCharacterVisible);
			return Task.CompletedTask;
		}

		/// <summary>
		/// Every change of declare-as clears SplitCategory and resets the declaration format the
		/// same way SetCompositionFormat does. The read-only flag is then checked, and when it is
		/// true the three dependent formats are forced to continuous.
		/// </summary>
		private Task SetCompositionDeclareAs(string declareAs)
		{
			LayoutSettingsComposition.DeclareAs = declareAs;
			LayoutSettingsComposition.SplitCategory = false;
			LayoutSettingsComposition.DeclarationIngredientsAndCategoriesFormat = IsDeclarationIngredientsAndCategoriesFormatEnabled
				? LayoutComponentDeclarationIngredientsAndCategoriesFormat.BetweenStartAndEndCharacter.Name
				: null;
			NotifyOfPropertyChange(() => IsCompositionSplitCategoryVisible);
			NotifyOfPropertyChange(() => IsDeclarationIngredientsAndCategoriesFormatEnabled);
			NotifyOfPropertyChange(() => IsAllergensOriginsAndParametersFormatFieldReadOnly);
			if (IsAllergensOriginsAndParametersFormatFieldReadOnly)
			{
				UpdateFormatAllergensOriginsAndParameters();
			}
			return Task.CompletedTask;
		}

		/// <summary>
		/// A direct choice of declaration format can also make the dependent formats read-only, so
		/// the same check and forced update follow.
		/// </summary>
		private Task SetDeclarationIngredientsAndCategoriesFormat(string declarationIngredientsAndCategoriesFormat)
		{
			LayoutSettingsComposition.DeclarationIngredientsAndCategoriesFormat = declarationIngredientsAndCategoriesFormat;
			NotifyOfPropertyChange(() => IsAllergensOriginsAndParametersFormatFieldReadOnly);
			if (IsAllergensOriginsAndParametersFormatFieldReadOnly)
			{
				UpdateFormatAllergensOriginsAndParameters();
			}
			return Task.CompletedTask;
		}

		/// <summary>
		/// The Tasks returned by the three setters are discarded; each completes synchronously.
		/// Because the new format is continuous, the allergen and origin calls remove their columns
		/// even though they pass printValue true. The parameter call keeps one parameter and drops
		/// all parameter columns.
		/// </summary>
		private void UpdateFormatAllergensOriginsAndParameters()
		{
			SetAllergensInCompositionFormat(LayoutComponentFormat.Continuous.Name);
			SetOriginsFormat(LayoutComponentFormat.Continuous.Name);
			SetParametersFormat(LayoutComponentFormat.Continuous.Name);
		}

		private Task SetCompositionIngredientDescription(string ingredientDescription)
		{
			LayoutSettingsComposition.IngredientDescriptionName = ingredientDescription;
			return Task.CompletedTask;
		}

		/// <summary>
		/// The context is created with a null entity. DynamicEntity is set last so that the fields
		/// read whichever Entity the view model holds at the time they are evaluated.
		/// </summary>
		private INorrorelFormContext BuildCompositionValueSettingsFormContext()
		{
			var formContext = new NorrorelFormContext<LayoutComponent>(null);
			// The QUID rule lookup is bound two-way and routes changes through SetQuidRule. That
			// setter controls the visibility of the indented rehydration checkbox below.
			formContext.AddFieldEnumLookup(BestmixToken.Field_QuidRule, x => x.LayoutSettingsComposition.QuidRule, BestmixQuidRule.GetAll(), SetQuidRule, DisplayWidth.Width300)
				.WithIsOneWayBinding(false);

			formContext.AddFieldCheckBox(BestmixToken.Field_UseRehydration, x => x.LayoutSettingsComposition.UseRehydration)
				.WithDynamicIsVisible(() => IsIngoingOverTotalWeight)
				.WithIndentation(25);

			formContext.AddFieldEnumLookup(NorrorelTranslateToken.Field_Value, x => x.LayoutSettingsComposition.Amounts, NorrorelEnum.GetAll<LayoutComponentAmounts>(), CompositionAmountSelected, DisplayWidth.Width300);

			formContext.AddFieldCheckBox(BestmixToken.Field_PrintValue, x => x.LayoutSettingsComposition.PrintValue);

			formContext.AddFieldCheckBox(BestmixToken.Field_SpaceBetweenValueAndUnit, x => x.LayoutSettingsComposition.SpaceBetweenValueAndUnit);

			formContext.AddFieldCheckBox(BestmixToken.Field_UseForOptimization, x => x.LayoutSettingsComposition.UseForOptimization, OnUseOptimizationEdited)
				.WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(BestmixImage.Recipe, BestmixToken.Field_UseForOptimization, BestmixToken.Field_WhenCheckedAddExtraConstraintsForOptimization, this));

			formContext.DynamicEntity = () => Entity;
			return formContext;
		}

		/// <summary>
		/// For these two rules UseRehydration is cleared. The notification then re-evaluates
		/// IsIngoingOverTotalWeight, which decides whether the rehydration checkbox is shown.
		/// </summary>
		private Task SetQuidRule(string quidRuleName)
		{
			LayoutSettingsComposition.QuidRule = quidRuleName;
			if (quidRuleName == BestmixQuidRule.RehydratedWeightOverTotalRehydratedWeight.Name ||
				quidRuleName == BestmixQuidRule.IngoingWeightOverEvaporatedWeight.Name)
			{
				LayoutSettingsComposition.UseRehydration = false;
			}
			NotifyOfPropertyChange(() => IsIngoingOverTotalWeight);
			return Task.CompletedTask;
		}
		private Task CompositionAmountSelected(string amounts)
		{
			LayoutSettingsComposition.Amounts = amounts;
			return Task.CompletedTask;
		}

		private Task OnUseOptimizationEdited(bool useOptimization)
		{
			// Writes through Entity.LayoutSettingsComposition, unlike the other setters, which use
			// the LayoutSettingsComposition property.
			Entity.LayoutSettingsComposition.UseForOptimization = useOptimization;
			return Task.CompletedTask;
		}

		/// <summary>
		/// printValue is passed as true, so PrintAllergens is not consulted here. A Columns format
		/// adds the allergen column and any other format removes it.
		/// </summary>
		private Task SetAllergensInCompositionFormat(string format)
		{
			LayoutSettingsComposition.FormatAllergensName = format;
			AddOrRemoveColumnOrderForType(LayoutSettingsComposition.FormatAllergensName, BestmixDomainType.Allergen.TranslateToken.TokenTranslatedValue, true);
			NotifyOfPropertyChange(() => IsAllergensInCompositionContinuousFormat);
			NotifyOfPropertyChange(() => IsAllergensStartAndEndCharacterVisible);
			return Task.CompletedTask;
		}

		private Task SetOriginsFormat(string format)
		{
			LayoutSettingsComposition.FormatOriginsName = format;
			AddOrRemoveColumnOrderForType(LayoutSettingsComposition.FormatOriginsName, BestmixDomainType.Origin.TranslateToken.TokenTranslatedValue, true);
			NotifyOfPropertyChange(() => IsOriginsContinuousFormat);
			NotifyOfPropertyChange(() => IsOriginsStartAndEndCharacterVisible);
			return Task.CompletedTask;
		}

		/// <summary>
		/// The translated token tells the two types apart. In the add branch the column-order
		/// object kept on the composition settings for allergens or origins is reused: it gets the
		/// translated name as FieldName and a Sequence one past the current maximum. For example,
		/// if the maximum is 4 it gets 5.
		/// </summary>
		private void AddOrRemoveColumnOrderForType(string format, string tokenTranslatedValue, bool printValue)
		{
			if (format == LayoutComponentFormat.Columns.Name & printValue)
			{
				LayoutComponentColumnOrder columnOrder = tokenTranslatedValue == BestmixDomainType.Allergen.TranslateToken.TokenTranslatedValue
					? LayoutSettingsComposition.AllergensColumnOrder
					: tokenTranslatedValue == BestmixDomainType.Origin.TranslateToken.TokenTranslatedValue
						? LayoutSettingsComposition.OriginsColumnOrder :
						null;
				columnOrder.FieldName = tokenTranslatedValue;
				columnOrder.Sequence = ColumnOrders.Max(x => x.Sequence) + 1;
				if (columnOrder != null)
				{
					ColumnOrders.Add(columnOrder);
				}
			}
			else
			{
				// Only the first entry whose FieldName equals the translated name is removed.
				LayoutComponentColumnOrder columnOrder = ColumnOrders.FirstOrDefault(x => x.FieldName == tokenTranslatedValue);
				if (columnOrder != null)
				{
					ColumnOrders.Remove(columnOrder);
				}
			}
			// Runs after both branches so the grid's sequence numbers are reapplied after every
			// add or remove.
			ApplyNewColumnOrderSequencers(CompositionColumnOrderGridContext);
		}

		/// <summary>
		/// Continuous keeps one parameter and requests 0 columns, which removes all positioned
		/// parameter columns. Any other format requests 1: it adds a first column when none exists,
		/// or trims an existing set down to position 1. When parameters are not printed, the
		/// request for 1 is ignored.
		/// </summary>
		private Task SetParametersFormat(string format)
		{
			LayoutSettingsComposition.FormatParametersName = format;
			NotifyOfPropertyChange(() => IsParametersContinuousFormat);
			NotifyOfPropertyChange(() => IsParametersColumnsFormat);
			NotifyOfPropertyChange(() => IsParametersStartAndEndCharacterVisible);

			if (LayoutSettingsComposition.FormatParametersName == LayoutComponentFormat.Continuous.Name)
			{
				LayoutSettingsComposition.NumberOfParameters = 1;
				OnNumberOfParametersSet(0);
			}
			else
			{
				OnNumberOfParametersSet(1);
			}
			return Task.CompletedTask;
		}


		/// <summary>
		/// Reconciles the positioned parameter columns in ColumnOrders with the requested count. A
		/// null count is treated as 0 and a fractional one is truncated, so 2.7 becomes 2. Nothing
		/// happens without a grid context, for a negative count, or for a nonzero count while
		/// parameters are not printed.
		/// </summary>
		private Task OnNumberOfParametersSet(double? numberOfParameters)
		{
			var gridContext = CompositionColumnOrderGridContext;
			if ((gridContext == null))
			{
				return Task.CompletedTask;
			}
			if (!LayoutSettingsComposition.PrintParameters && (int)numberOfParameters.GetValueOrDefault() != 0)
			{
				return Task.CompletedTask;
			}
			
			int numberOfParametersInt = (int)numberOfParameters.GetValueOrDefault();

			if(numberOfParametersInt < 0)
			{
				return Task.CompletedTask;
			}

			// Only parameter columns that have a position are counted, in position order. Columns
			// without a position are never added or removed here.
			var parameterColumns = ColumnOrders
				.OfType<ParameterLayoutComponentColumnOrder>()
				.Where(p => p.ParameterPosition.HasValue)
				.OrderBy(p => p.ParameterPosition)
				.ToList();
			
			int currentCount = parameterColumns.Count;

			// Removal is by position, not by list index. With positions 1, 2 and 3 and a request
			// of 1, the columns at positions 2 and 3 are dropped.
			if (numberOfParametersInt < currentCount)
			{
				// Remove excess from the end
				foreach (var remove in parameterColumns
				             .Where(p => p.ParameterPosition > numberOfParametersInt)
				             .ToList())
				{
					ColumnOrders.Remove(remove);
				}
			}
			else if (numberOfParametersInt > currentCount)
			{
				// New columns take the positions after the current count and sequences after the
				// current maximum. With one column, a maximum sequence of 6 and a request of 3,
				// "Parameter 2" gets sequence 7 and "Parameter 3" gets sequence 8, each shown, 200
				// wide and left-aligned.
				int maxSequence = ColumnOrders.Any()
					? ColumnOrders.Max(x => x.Sequence)
					: 0;
				for (int i = currentCount + 1; i <= numberOfParametersInt; i++)
				{
					ColumnOrders.Add(new ParameterLayoutComponentColumnOrder
					{
						FieldName = $"{BestmixDomainType.Parameter.TranslateToken.TokenTranslatedValue} {i}",
						ParameterPosition = i,
						Sequence = ++maxSequence,
						Show = true,
						Width = 200,
						AlignmentEnum = NorrorelAlignment.Left
					});
				}
			}
			else if(numberOfParametersInt == 0 && currentCount > 0)
			{
				foreach (var remove in parameterColumns)
				{
					ColumnOrders.Remove(remove);
				}
			}
			// Resequencing runs even when the count was unchanged.
			ApplyNewColumnOrderSequencers(CompositionColumnOrderGridContext);
			return Task.CompletedTask;
		}
	}




}
