/*
 * Builds the parameter grid of a side-by-side formula comparison and supplies the cell decorators
 * that colour and add icons to the composition, analysis and parameter grids. The site filter id
 * in _formulaSiteIdForFilter is shared state. CreateAndSetParameterGridContext reads it to decide
 * which formula columns to add. OnAfterSiteFilterSelected writes it, then rebuilds the
 * composition, analysis and parameter grid contexts and finally applies the composition filters.
 * The decorators share NotPresentDecorator, which greys out read-only cells.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Interfaces;
using System.Linq;


namespace Bestmix.Frontend.ViewModels.Main.FormulaProjects
{
	public partial class FormulaSideBySideControlViewModel : ViewModelBase, IFormulaSideBySideControlViewModel, IHasEntity<SideBySide>, IHasNutrientSelectionTable, ICanHaveMultipleViews
	{
		#region - [ Parameterssectie ] -
		/// <summary>
		/// Method that creates the grid context and sets it
		/// </summary>
		private void CreateAndSetParameterGridContext()
		{
			// The context is fully configured before it is assigned to ParameterGridContext at the
			// end, so the grid never sees a half-built set of columns.
			NorrorelGridContext<SideBySideParameterRow> parameterGridContext = new NorrorelGridContext<SideBySideParameterRow>();

			parameterGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Parameter.Code);
			parameterGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Parameter.DescriptionText);
			parameterGridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Parameter.ExtendedDescriptionText).WithIsVisible(false);
			parameterGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.Parameter.DataType.TranslateToken.TokenTranslatedValue);
			parameterGridContext.AddFieldLabel(BestmixToken.Field_Unit, x => x.Parameter.Unit.DescriptionOrNoDescription);


			// Only the five label columns exist at this point, so only they are fixed; the formula
			// value columns added below stay unfixed.
			parameterGridContext.GridFields.ForEach(x => x.IsFixed = true);

			// Formulas without a DisplaySequence sort last because null becomes int.MaxValue;
			// sequences 2, null and 1 give the order 1, 2, null.
			var formulaList = Project.UsedFormulas.OrderBy(f => f.DisplaySequence.GetValueOrDefault(int.MaxValue)).ToList();
			for (int i = 0; i < formulaList.Count; i++)
			{
				var f = formulaList[i];
				// A filter of -1 means no site filter, so every formula gets a column; otherwise
				// only formulas on the selected site do.
				if (f.Formula.SiteId == _formulaSiteIdForFilter || _formulaSiteIdForFilter == -1)
				{
					// The loop variable is copied because the lambdas run later. Capturing i
					// itself would make every column read the final value of i. The index is the
					// position in the full sorted list, not among shown columns, so Values[index]
					// stays aligned when some formulas are filtered out.
					var index = i;
					// Every parameter value cell is passed true and so is always greyed. The
					// header colour reflects the formula's optimization status.
					parameterGridContext.AddFieldVariableType("ParameterValue", NorrorelTranslateToken.FromText(f.DisplayValue), x => x.Values[index].VisualValue, x => x.Values[index].DataType, x => x.Values[index].ListValues, x => x.NrOfDecimals).WithIsSortable(false)
						.WithAllowMoving(false).WithIsResizable(false)
						.WithDecorator(x => NotPresentDecorator(true))
						.WithIsDynamic(true)
						.HeaderBackgroundColor = BestmixFormulaOptimizationStatus.GetColorByStatusName(f.OptimizationStatusName);
				}
			}
			parameterGridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(FormulaParametersGridSettingKey);
			// The rows are supplied as a function, so the grid reads Entity.ParameterRows each
			// time it asks rather than keeping a snapshot.
			parameterGridContext.DynamicItems = () => Entity.ParameterRows;
			ParameterGridContext = parameterGridContext;
		} 
		#endregion

		#region - [ hulpmethodes ] -

		/// <summary>
		/// The restriction colouring is built from the value's visual norms. The cell is greyed if
		/// read-only, price-source icons are added for the VisualPrice column, and the amount base
		/// icon is added unless the constraint is AmountExternalSum.
		/// </summary>
		private NorrorelGridCellDecoration CompositionDecorator(RowCellValue<SideBySideCompositionRow> compositionRow, int index)
		{
			var value = compositionRow.CurrentRow.Values[index];
			var row = compositionRow.CurrentRow;
			var fieldName = value.FieldName;
			var normMinimum = value.VisualMinimum;
			var normMaximum = value.VisualMaximum;
			var normLowerLimit = value.VisualLowerLimit;
			var normUpperLimit = value.VisualUpperLimit;
			var normOnType = value.VisualAmountOnType;
			var amountBaseName = value.AmountBaseName;

			var decorator = CommonGridCellDecorators.RestrictionsDecorator(new RestrictionsDecoratorArg(fieldName, normMinimum, normMaximum, normLowerLimit, normUpperLimit, normOnType, row));


			NotPresentDecorator(decorator, value.IsReadOnly);
			if (value.FieldName == "VisualPrice")
			{
				if (value.IsPriceOverlay)
				{
					if (row.IsIngredient)
					{
						// A site-specific price takes precedence over a customer-specific one.
						// Both null and -1 mean that no overlay source of that kind is set.
						if (value.IngredientPriceSiteId.HasValue && value.IngredientPriceSiteId != -1)
						{
							decorator.Icons.Add(new NorrorelGridIcon(BestmixImage.Site, BestmixToken.Tooltip_IngredientSiteOverlayWithParams.WithParams(value.IngredientPriceSite.DescriptionOrNoDescription)));
						}
						else if (value.IngredientPriceCustomerId.HasValue && value.IngredientPriceCustomerId != -1)
						{
							decorator.Icons.Add(new NorrorelGridIcon(BestmixImage.Customer, BestmixToken.Tooltip_IngredientCustomerOverlayWithParams.WithParams(value.IngredientPriceCustomer!.DescriptionOrNoDescription)));
						}
					}

					else if (row.IsProduct)
					{
						// Without a project customer (-1) a product overlay icon is shown;
						// otherwise the customer icon shows the project customer's description.
						if (Project.CustomerId == -1)
							decorator.Icons.Add(new NorrorelGridIcon(BestmixImage.Product, BestmixToken.Tooltip_ProductPriceOverlay));
						else
							decorator.Icons.Add(new NorrorelGridIcon(BestmixImage.Customer, BestmixToken.Tooltip_IngredientCustomerOverlayWithParams.WithParams(Project.Customer!.DescriptionOrNoDescription)));
					}
					else if (row.IsRecipeBase)
					{
						decorator.Icons.Add(new NorrorelGridIcon(BestmixImage.Recipe, BestmixToken.Tooltip_RecipePriceOverlay));
					}
				}
				else if (value.IsPriceDefault && row.IsIngredient)
				{
					decorator.Icons.Add(new NorrorelGridIcon(BestmixImage.ApplicationSettings, BestmixToken.Tooltip_IngredientDefaultPrice));
				}
			}

			// Amount base can not be overridden for composition materials with amount type ExternalSum
			// These columns should not have the AmountBase overlay icon
			if (value.ConstraintTypeName != BestmixFormulaMaterialConstraintType.AmountExternalSum.Name)
			{
				CommonGridCellDecorators.AmountBaseDecorator(decorator, fieldName, amountBaseName);
			}

			return decorator;
		}

		private NorrorelGridCellDecoration AnalysisDecorator(RowCellValue<SideBySideAnalysisRow> analysisRow, int index)
		{
			var value = analysisRow.CurrentRow.Values[index];
			var row = analysisRow.CurrentRow;

			// The cast yields null when the cell value is not a double.
			var rowCellValue = analysisRow.CellValue as double?;

			var fieldName = value.FieldName;
			// The field being edited takes the cell's current value instead of the stored one, so
			// the restriction check reflects what is in the cell. For example, with fieldName
			// VisualMinimum, a cell value of 5.0 and a stored 3.0, normMinimum becomes 5.0.
			var normMinimum = (fieldName == nameof(SideBySideAnalysisValue.VisualMinimum)) ? rowCellValue : value.VisualMinimum;
			var normMaximum = (fieldName == nameof(SideBySideAnalysisValue.VisualMaximum)) ? rowCellValue : value.VisualMaximum;
			var normLowerLimit = (fieldName == nameof(SideBySideAnalysisValue.VisualLowerLimit)) ? rowCellValue : value.VisualLowerLimit;
			var normUpperLimit = (fieldName == nameof(SideBySideAnalysisValue.VisualUpperLimit)) ? rowCellValue : value.VisualUpperLimit;
			var normOnType = value.VisualAmountOnType;
			var lowerLimitFromExcel = value.LowerLimitFromEquation;
			var upperLimitFromExcel = value.UpperLimitFromEquation;
			var minimumFromExcel = value.MinimumFromEquation;
			var maximumFromExcel = value.MaximumFromEquation;
			var targetFromExcel = value.TargetFromEquation;
			var supplyFromExcel = value.SupplyFromEquation;

			// Unlike the composition variant, the equation-derived flags for each limit are passed
			// in as well, together with the trailing true.
			var decorator = CommonGridCellDecorators.RestrictionsDecorator(new RestrictionsDecoratorArg(fieldName, normMinimum, normMaximum, normLowerLimit, normUpperLimit, normOnType, row,
				minimumFromExcel,
				maximumFromExcel,
				lowerLimitFromExcel,
				upperLimitFromExcel,
				targetFromExcel,
				supplyFromExcel,
				normOnType,
				true));

			NotPresentDecorator(decorator, value.IsReadOnly);
			return decorator;
		}

		/// <summary>
		/// Kleur en icoon voor grondstofcode
		/// </summary>
		private NorrorelGridCellDecoration CompositionCodeDecorator(RowCellValue<SideBySideCompositionRow> compositionRow)
		{
			var decorator = new NorrorelGridCellDecoration();
			var row = compositionRow.CurrentRow;


			// The enzyme icon replaces the row's own image; the two are never shown together.
			if (row.Values.Any(x => x.IsEnzyme))
			{
				decorator.Icons.Add(new NorrorelGridIcon(BestmixImage.Enzyme));
			}
			else if (row.Image != null)
			{
				decorator.Icons.Add(new NorrorelGridIcon(row.Image));
			}
			// One value that is not at 100 percent is enough to mark the whole code cell with the
			// error colour and white text.
			if (row.Values.Any(x => x.Not100Percent))
			{
				decorator.BackgroundColor = BestmixColor.GridCellColorError;
				decorator.TextColor = BestmixColor.White;
			}
			// This icon is added in addition to any enzyme or row image icon.
			if (row.Values.Any(x => x.HasConstraintDefined))
			{
				decorator.Icons.Add(new NorrorelGridIcon(BestmixImage.ConsolidatedComposition, BestmixToken.Tooltip_ConsolidatedConstraintDefined));
			}
			return decorator;
		}

		/// <summary>
		/// Kolommen met N.V.T. zijn grijs gekleurd
		/// </summary>
		private NorrorelGridCellDecoration NotPresentDecorator(bool isReadOnly)
		{
			var decorator = new NorrorelGridCellDecoration();
			NotPresentDecorator(decorator, isReadOnly);
			return decorator;
		}
		/// <summary>
		/// Cells that are not read-only are left untouched. For read-only cells any background
		/// colour set earlier, such as by RestrictionsDecorator, is overwritten with light grey.
		/// </summary>
		private void NotPresentDecorator(NorrorelGridCellDecoration decoration, bool isReadOnly)
		{
			if (isReadOnly)
			{
				decoration.BackgroundColor = NorrorelColor.LightGray;
				decoration.BackgroundOpacity = 0.3;
			}
		}
		#endregion

		#region - [ site filter ] -
		public void OnAfterSiteFilterSelected(int siteId)
		{
			_formulaSiteIdForFilter = siteId;
			// Without an active view and a loaded entity only the filter is stored, and later grid
			// builds pick it up. The grids are rebuilt before ApplyCompositionFilters so that the
			// filters apply to the new composition grid.
			if (IsActive && Entity != null)
			{
				CreateAndSetCompositionGridContext();
				CreateAndSetAnalysisGridContext();
				CreateAndSetParameterGridContext();
				ApplyCompositionFilters();
			}
		} 
		#endregion
	}
}
