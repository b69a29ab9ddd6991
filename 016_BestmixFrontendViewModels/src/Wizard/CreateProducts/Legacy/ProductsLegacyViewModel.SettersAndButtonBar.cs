/*
 * Handles the edits, actions and tab rules of the legacy products step of the wizard for the
 * currently selected product. Field setters either change the product directly or go through
 * ExecuteSharedFunction on the recipe (SharedState.Entity) or on the product, and most end with
 * SetProductNeedsToBeRounded. Rounding, adjust-to-batch and weight edits queue product ids in
 * _productIdsForComplianceCheck, and RoundProduct also queues the recipe in _recipeIdsToClassify.
 * AdjustToBatch reads the original main-product batch weights from
 * _originalVisualBatchWeightByTypedId, and SetBatchWeight keeps them current, so that dictionary
 * must be filled for every main product beforehand. RefreshExtraInformationOnTop rebuilds the
 * summary shown above the product after changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.TabKeys;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.FunctionArguments.HasNetBatchWeight;
using Bestmix.Domain.FunctionArguments.Parameters;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas;
using Bestmix.Frontend.ViewModels.Main.Products;

namespace Bestmix.Frontend.ViewModels.Wizard.CreateProducts.Legacy
{
	public partial class ProductsLegacyViewModel : WizardExPageViewModelBase,
		IFormulaCompositionViewModelConductor<Product>
	{
		/// <summary>
		/// Serializes the value to JSON and sends it through the recipe-level execute function,
		/// addressed to the selected product by DomainKey, with SetParameterValueFromVisualValue
		/// named as the inner function and the parameter's data type passed through.
		/// </summary>
		private async Task SetParameterValue(ParameterValue parameterValue, ParameterType valueType, object value, object oldCellValue)
		{
			var parameterSetValue = new ParameterSetValueArg(
				parameterValue.ParameterId,
				value.ToJson(),
				parameterValue.DataTypeName,
				valueType,
				true,
				null,
				false);

			await ExecuteSharedFunction<RecipeBase>(SharedFunction.RecipeProductExecuteFunction,
				SharedState.Entity,
				new FunctionArgument()
					.WithJsonObject(new RecipeProductExecuteFunctionArg(
						SelectedProduct.DomainKey,
						SharedFunction.SetParameterValueFromVisualValue.Name,
						parameterSetValue))
					.WithPassThroughObject(parameterValue.DataType));
			// Single throws unless exactly one recipe product has the selected product's id, so
			// this also confirms the product belongs to the recipe before it is queued for the
			// compliance check.
			var product = SharedState.Entity.Products.Single(x => x.Id == SelectedProduct.Id);
			_productIdsForComplianceCheck.Add(product.Id);
		}

		/// <summary>
		/// A parameter change only refreshes the on-top summary; it does not mark the product for
		/// rounding.
		/// </summary>
		private void OnParameterValueChanged()
		{
			RefreshExtraInformationOnTop();
		}

		/// <summary>
		/// Changes the pricelist id on the product without any shared function call, then flags the
		/// product for rounding.
		/// </summary>
		private Task SetIngredientPricelist(int? id)
		{
			SelectedProduct.FormulaIngredientPricelistId = id;
			
			SetProductNeedsToBeRounded();
			return Task.CompletedTask;
		}

		private async Task SetBatchWeight(double? arg)
		{
			//the product should always have a batchweight. If this is not the case the wizard will give an error when you press next.
			if (arg != null)
			{
				// Only a non-null weight clears the error; clearing the weight to null leaves any
				// existing error in place.
				Errors.Remove(BestmixToken.ErrMsg_CreateProductsNoBatchWeight);
			}		
			
			await ExecuteSharedFunction<Product>(SharedFunction.SetNetBatchWeight, SelectedProduct,
				new SetNetBatchWeightArg(arg, isVisualValue: true));

			SetProductNeedsToBeRounded();

			// Stores the new visual weight for main products so a later AdjustToBatch uses it as
			// the original batch weight; a main product missing from the dictionary throws here
			// instead.
			if (SelectedProduct.IsMainProduct)
			{
				var typedId = SelectedProduct.GetTypedId();
				if (_originalVisualBatchWeightByTypedId.ContainsKey(typedId))
				{
					_originalVisualBatchWeightByTypedId[typedId] = arg; 
				}
				else
				{
					throw new Exception($"The batchweight for the product with id {typedId.Id} was not found in the dictionary. Please make sure the batchweight of all main products get stored in the dictionary when loading the products view.");
				}
			}
			
		}

		/// <summary>
		/// The selected product acts as a material in other products: every recipe product whose
		/// scrap list has an entry for it gets the new visual scrap, e.g. two products using it as
		/// an ingredient both change, while products without such an entry stay as they are.
		/// </summary>
		private Task SetScrap(double? scrapValue)
		{
			var selectedId = SelectedProduct.GetTypedId();
			foreach (var product in SharedState.Entity.Products)
			{
				var materialScrapValue = product.MaterialScrapValues.FirstOrDefault(x => x.MaterialTypedId == SelectedProduct.GetTypedId());
				if (materialScrapValue != null)
				{
					materialScrapValue.VisualScrapValue = scrapValue;
				}
			}

			return Task.CompletedTask;
		}
		
		/// <summary>
		/// The new value is not stored here; the change only marks the product as needing rounding
		/// again.
		/// </summary>
		private Task SetCalculatePrices(double? arg)
		{
			SetProductNeedsToBeRounded();
			return Task.CompletedTask;
		}

		private Task SetInclusionRate(double? arg)
		{
			// Every material constraint of the selected product gets its enzyme type reset to
			// Unknown before rounding is flagged.
			SelectedProduct.MaterialConstraints.ForEach(x => { x.EnzymeTypeName = EnzymeType.Unknown.Name; });
			SetProductNeedsToBeRounded();
			return Task.CompletedTask;
		}

		private Task SetEvaporationMethod(BestmixFormulaEvaporationMethod arg)
		{
			SetProductNeedsToBeRounded();
			return Task.CompletedTask;
		}

		private Task SetEvaporation(double? arg)
		{
			SetProductNeedsToBeRounded();
			return Task.CompletedTask;
		}

		private Task SetEvaporationTill(double? arg)
		{
			SetProductNeedsToBeRounded();
			return Task.CompletedTask;
		}

		/// <summary>
		/// The on-top fields are set first and ExtraInformationViewModel is initialized last, so it
		/// sees the updated values; the approval status is only set when approval roles are
		/// enabled.
		/// </summary>
		internal void RefreshExtraInformationOnTop()
		{
			SetPricelistExtraInformationOnTop();
			SharedFormulaHelper.FillReferenceNutrientOnTop(SelectedProduct, ProductMasterTemplate);
			SelectedProduct.SetAnimalTypeOnTop();
			SelectedProduct.SetVisualPricesOnTopBold();
			if (_applicationSettings.UseApprovalRoles)
			{
				SelectedProduct.SetApprovalStatusOnTop();
			}
			ExtraInformationViewModel.Initialize(SelectedProduct, ProductMasterTemplate, false, false);
		}
		
		internal void SetPricelistExtraInformationOnTop()
		{
			// Empty when no pricelist id is set; otherwise the loaded pricelist's description is
			// shown.
			SelectedProduct.PricelistOnTop.VisualValue = SelectedProduct.IngredientPricelistId.HasValue == false ? null : SelectedProduct.IngredientPricelist.DescriptionOrNoDescription;
		}

		/// <summary>
		/// Each tuple pairs a composition row with its new rounded weight; all rows are sent in one
		/// FormulaSetMaterialValue call on the property VisualRoundedWeight, then prices are
		/// recalculated with all recipe products passed through, and dependent products are marked
		/// unrounded.
		/// </summary>
		public async Task SetVisualRoundedWeight(List<(CompositionRow, double?)> rowsToSet)
		{
			var args = rowsToSet.Select(x => new FormulaSetMaterialValueArg.ValueArg()
			{
				FormulaMaterialArg = new FormulaMaterialArg(x.Item1.ParentFormulaTypedId, x.Item1.MaterialTypedId, x.Item1.MaterialConstraint.IsConcentrate),
				NewValue = x.Item2
			}).ToList();
			
			var formulaSetMaterialArg = new FormulaSetMaterialValueArg(
				"VisualRoundedWeight",		
				args,
				_automaticRunEvaluationEquation,
				_automaticRunFinancialEquation,
				true,
				false,
				false,
				false,
				false,
				true,
				true);
			
			await ExecuteSharedFunction<RecipeBase>(SharedFunction.RecipeProductExecuteFunction, SharedState.Entity, new RecipeProductExecuteFunctionArg(SelectedProduct.DomainKey,
				   SharedFunction.FormulaSetMaterialValue.Name,
				   formulaSetMaterialArg));
	        
			await this.ExecuteSharedFunction<Product>(SharedFunction.ProductUpdatePrices, SelectedProduct,
				new FunctionArgument()
					.WithPassThroughObject(SharedState.Entity.Products));
			
			HandleRoundedWeightChanged();
		}

		/// <summary>
		/// Rounds through the recipe-level rounding function, then refreshes the summary, queues
		/// the recipe for classification and the selected product for compliance, and marks its
		/// consolidated composition as stale.
		/// </summary>
		public async Task RoundProduct()
		{
			await ExecuteSharedFunction<RecipeBase>(SharedFunction.ProductRoundProducts, SharedState.Entity,
				new RecipeRoundProductsArg(
					_automaticRunEvaluationEquation, 
					_automaticRunFinancialEquation));
			
			RefreshExtraInformationOnTop();

			_recipeIdsToClassify.Add(SharedState.Entity.Id);

			var product = SharedState.Entity.Products.Single(x => x.Id == SelectedProduct.Id);
			_productIdsForComplianceCheck.Add(product.Id);

			SelectedProduct.IsConsolidatedCompositionRecalculated = false;
		}
		
		/// <summary>
		/// Flags the product for rounding first so the rounding function processes it again even if
		/// it was already rounded.
		/// </summary>
		private async Task RoundProductAgain()
		{
			SetProductNeedsToBeRounded();
			await RoundProduct();
		}

		/// <summary>
		/// Builds up to three entries: an equation dropdown (F2 evaluation, F3 financial) when
		/// equations are enabled, and adjust-to-batch and round-again entries whose visibility is
		/// re-evaluated and shown only while the selected product is a main product.
		/// </summary>
		private NorrorelMenuItemCollection CreateButtonBar()
		{
			var menu = new NorrorelMenuItemCollection();

			if (Permissions.HasFeature(BestmixFeature.UseEquations) && HasFunctionPostProcessingCalculate)
			{
				menu.Add(new NorrorelMenuButton(BestmixToken.Button_Equation_Calculate, BestmixImage.Equation) { Type = NorrorelMenuButton.ButtonType.Dropdown }
					.Add(new NorrorelMenuButton(BestmixToken.Button_Calculate_EvaluationEquation, BestmixImage.Equation, CommandBuilder.CreateAsync(ExecuteEvaluationEquation, null, Key.F2)))
					.Add(new NorrorelMenuButton(BestmixToken.Button_Calculate_FinancialEquation, BestmixImage.Equation, CommandBuilder.CreateAsync(ExecuteFinancialEquation, null, Key.F3))));				
			}
			
			if (HasFunctionPostProcessingAdjustToBatch)
			{
				menu.Add(new NorrorelMenuButton(BestmixToken.Button_AdjustToBatch, BestmixImage.AdjustToBatch)
					{
						Type = NorrorelMenuButton.ButtonType.Dropdown,
						DynamicIsVisible = () => SelectedProduct.IsMainProduct
					}
					.Add(new NorrorelMenuButton(BestmixToken.Button_AdjustToBatch_AllMaterials, BestmixImage.AdjustToBatch, CommandBuilder.CreateAsync(() => AdjustToBatch(true))))
					.Add(new NorrorelMenuButton(BestmixToken.Button_AdjustToBatch_SelectedMaterials, BestmixImage.AdjustToBatch, CommandBuilder.CreateAsync(() => AdjustToBatch(false)))));	
			}

			if (HasFunctionPostProcessingRoundAgain)
			{
				menu.Add(new NorrorelMenuButton(BestmixToken.Button_RoundAgain, BestmixImage.Round, CommandBuilder.CreateAsync(RoundProductAgain))
					{
						DynamicIsVisible = () => SelectedProduct.IsMainProduct
					});
			}
			return menu;
		}
		
		private async Task ExecuteEvaluationEquation()
		{
			await ExecuteEquations(nameof(Product.EvaluationEquationId));
			RefreshExtraInformationOnTop();
		}

		private async Task ExecuteFinancialEquation()
		{
			await ExecuteEquations(nameof(Product.FinancialEquationId));
			RefreshExtraInformationOnTop();
		}
		
		/// <summary>
		/// Returns null without running anything unless a product is selected, at least one
		/// equation name is non-null and the equation feature is enabled; after running, the
		/// composition view rebinds its analysis and reapplies the nutrient selection.
		/// </summary>
		private async Task<FunctionResponse> ExecuteEquations(params string[] equations)
		{
			FunctionResponse response = null;
			if (SelectedProduct != null && SelectedProduct.IsSelected && equations != null && equations.Any(x => x != null) && Permissions.HasFeature(BestmixFeature.UseEquations))
			{
				response = await ExecuteSharedFunction<RecipeBase>(SharedFunction.RecipeProductExecuteEquation, SharedState.Entity, 
					new FunctionArgument()
						.WithStringList(equations)
						.WithDomainKey(SelectedProduct.DomainKey));

				if (ProductCompositionViewModel != null && SelectedProduct != null && SelectedProduct.IsSelected)
				{
					ProductCompositionViewModel.RebindAnalysis();
					await ProductCompositionViewModel.ApplyNutrientSelection();
				}
			}

			return response;
		}

		/// <summary>
		/// Adjusts either the whole composition or only the rows selected in the composition grid
		/// towards the stored original batch weight of the selected product.
		/// </summary>
		private async Task AdjustToBatch(bool adjustAllMaterials)
		{
			IEnumerable<NorrorelTypedId> materialIds;

			if (adjustAllMaterials)
			{
				materialIds = SelectedProduct.Composition.Select(x => x.MaterialTypedId);
			}
			else
			{
				materialIds = GetSelectedMaterialIds();
			}

			// The indexer throws when the selected product has no stored weight, which happens for
			// products that are not main products.
			var originalBatchWeight = _originalVisualBatchWeightByTypedId[SelectedProduct.GetTypedId()];
			var adjustToBatchArg = new FormulaAdjustToBatchArg(_automaticRunEvaluationEquation, _automaticRunFinancialEquation, materialIds, originalBatchWeight, SelectedProduct.Id);
			await ExecuteSharedFunction<RecipeBase>(SharedFunction.ProductAdjustToBatch, SharedState.Entity, adjustToBatchArg);
			RefreshExtraInformationOnTop();
			HandleRoundedWeightChanged();
		}

		private IEnumerable<NorrorelTypedId> GetSelectedMaterialIds()
		{
			return ProductCompositionViewModel.FormulaTotalCompositionControl.CompositionContext.SelectedItems.Select(x=>x.MaterialTypedId);
		}
		
		/// <summary>
		/// Any recipe product that uses the selected product as a material is marked not rounded,
		/// because its ingredient weight has changed.
		/// </summary>
		private void HandleRoundedWeightChanged()
		{
			SharedState.Entity.Products.Where(x => x.Composition.Any(y => y.MaterialTypedId == SelectedProduct.GetTypedId()))
				.ForEach(x =>
				{
					x.IsRounded = false;
				});

			var product = SharedState.Entity.Products.Single(x => x.Id == SelectedProduct.Id);
			_productIdsForComplianceCheck.Add(product.Id);

			SelectedProduct.IsConsolidatedCompositionRecalculated = false;
		}

		/// <summary>
		/// A product configuration that hides the tab wins; otherwise the tab needs recipe
		/// post-processing, the links tab permission and a template that explicitly shows it, so a
		/// missing template or setting hides the tab.
		/// </summary>
		private void SetLinksTabVisibility()
		{
			// For generate products firstly check if the tabVisibility option is configured in the productsettings.
			if (GetConfigurationForSelectedProduct()?.Settings.PostProcessingTabSettings is { } postProcessingCloseProductsSettings &&
			    !postProcessingCloseProductsSettings.IsTabVisible(FormulaTabKey.Links.Name)) 
			{
				IsLinksTabVisible = false;
				return;
			}
			
			IsLinksTabVisible = 
				SharedState.IsRecipePostProcessing
				&& Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductEdit_Tab_Links) &&
				ProductMasterTemplate?.TemplateSettings?.ProductTabSettings?.IsTabVisible(FormulaTabKey.Links.Name) == true;
		}

		private void SetDeclarationTabVisibility()
		{
			// For generate products firstly check if the tabVisibility option is configured in the productsettings.
			if (GetConfigurationForSelectedProduct()?.Settings.PostProcessingTabSettings is { } postProcessingCloseProductsSettings &&
			    !postProcessingCloseProductsSettings.IsTabVisible(FormulaTabKey.Declaration.Name)) 
			{
				IsDeclarationTabVisible = false;
				return;
			}
			
			// For single view it is decided by the permission for declaration label.
			if (CurrentView == EProductsView.SingleView.ToString())
			{
				IsDeclarationTabVisible = HasAccessCompendiumRules;
				return;
			}

			// Else the tab is visible if compendium rules are supported, and a declaration label action is configured for the product master.
			var actionRow = SharedState.MainLevelActionRows.FirstOrDefault(r => r.ProductMasterId == SelectedProduct.ProductMasterId) ?? SharedState.SubLevelActionRows.FirstOrDefault(r => r.ProductMasterId == SelectedProduct.ProductMasterId);
			IsDeclarationTabVisible = _applicationSettings.UseCompendiumRules && actionRow?.ProductLabelActionName == BestmixProductLabelAction.GenerateLabel.Name;
		}
		
		/// <summary>
		/// Limits the compendium rule rows to those of the selected product's id; the filter
		/// captures the id at call time.
		/// </summary>
		private void SetProductCompendiumRulesFilter()
		{
			ProductCompendiumRulesFilter = new NorrorelFilter<ProductMasterCompendiumRuleRow>(
				x => x.ProductId,
				NorrorelFilterOperator.IsEqualTo,
				SelectedProduct.Id);
		}
	}
}
