/*
 * Resets a formula to an empty working state by giving it fresh instances of all its value,
 * constraint, overlay and settings collections, then builds the read-out values shown "on top" of
 * the formula. Each read-out is an ExtraInformationTypedValue that pairs a data type and a decimal
 * count with a label and with the FormulaTemplateInformationOnTopProperty it reports. A label
 * comes from one of two sources: a token name stored in ValueDescriptionTokenName, or a finished
 * text in DescriptionOvl built here from a translated token plus a basis or concentrate postfix.
 * All of this is written into properties of the partial Formula class, which the other parts of
 * the class share.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos.ExtraInformationValues;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects.Formulas
{
	public abstract partial class Formula : DomainObjectWithCodeDescFolder, ICanBeSaved, IHasId, IHasAuditFields, IMaterial, IHasMaterialTypeName, IHasDisplayValue, IHasImage, IHasCode, IHasDescription, IHasExtendedDescription, IHasHistoricalPrice, IHasCustomer, IHasCustomerId, IHasReportCustomer, IHasSite, IHasSiteId, IHasBatchWeightOverride, IHasBatchWeightOnTop, IHasBatchWeight, IHasVersion, IHasDomainSubType, IHasModelAnimalGroup, IHasEquation, IHasParametersFromTemplate, IHasDomainKey, IHasParameterValues, IHasParameterSelectionValuesFromTemplate, IDomainObject, IHasDisplayToken, IOverwritable, IHasAuditUIFields, INorrorelErrorInfo, IDataErrorInfo, IHasFieldErrors, IMapsToDomainType, IMetaModelObject, IHasSecurityKey, IHasCustomerParameterValues, IHasCustomerCheck, IHasInputResultOnTopParameters, IHasAnalysis, IHasReferenceNutrient, IHasDensity, IHasNutrientConstraints, IHasSnapshot, IHasTotalWeight, IHasAddIngredientsFromProductMaster, IHasFormulateAsConcentrate, IHasReportData, IHasTemplate, IHasDefaultBatchWeight, IUsesClientSideBusinessLogic, ICanOptimize, IHasEvaporation, IHasCustomerIdAndSiteId, IHasCosts, IBackupable, IHasPermissionVersion, IHasSiteDescription, IHasInclusionRate, IHasFloater, IHasLibraryValues, IDeclarationMainFormula, IDeclarationFormula, IHasLiquidRecipe, IHasVersionInformation
	{
		/// <summary>
		/// Every call replaces each collection and read-out with a new object, so earlier contents
		/// are dropped from this formula. Code that kept a reference to an old collection still
		/// holds that old object and will not see later changes made through these properties.
		/// Nothing is read from the previous state, so the result does not depend on what the
		/// formula held before the call.
		/// </summary>
		public void InitializeFormula()
		{
			
			// The collections are all created empty, so each one starts with no entries whether
			// the formula is new or being re-initialised.
			FormulaParameterValues = new ParameterValueCollection();
			FormulaAnalysis = new AnalysisValueCollection();
			FormulaComposition = new CompositionValueCollection();
			FormulaMaterialConstraints = new MaterialConstraintCollection();
			FormulaMainMaterialConstraints = new MainMaterialConstraintCollection();
			MainMaterialInfos = new MainMaterialInfoCollection();
			FormulaNutrientConstraints = new NutrientConstraintCollection();
			FormulaConsolidatedMaterialConstraints = new ConsolidatedMaterialConstraintCollection();
			FormulaExternalMaterialConstraints = new ExternalMaterialConstraintCollection();
			FormulaExternalMaterialValues = new ExternalMaterialValueCollection();
            FormulaInternalMaterialConstraints = new InternalMaterialConstraintCollection();
            FormulaIngredientOverlays = new EntityIngredientOverlaysCollection();
            FormulaMaterialInfos = new MaterialInfoCollection();
			// These two are single objects rather than collections: one holds reference values and
			// one holds reference prices used by the on-top display.
			FormulaReferenceValuesOnTop = new FormulaReferenceValuesOnTop();
			ReferencePricesOnTop = new FormulaReferencePricesOnTop();
			// LibraryValues uses LibraryValueCollectionWithoutEmpty, a different type from the
			// other collections, so swapping it for a plain collection type could change how it is
			// filled.
			LibraryValues = new LibraryValueCollectionWithoutEmpty();
			LinkValues = new LinkValueCollection();
			FormulaSensitivityData = new SensitivityData();
			SubFormulaChanges = new SubFormulaChanges();
			ChangeManagement = new FormulaChangeManagement();
			ListIngredientsSettings = new ListIngredientsSettings();
			RecipeDeclarationSettings = new RecipeDeclarationSettings();
            FormulaAnalysisRemark = new AnalysisRemarkValueCollection();
            FormulaCompositionRemark = new CompositionRemarkValueCollection();
            MaterialScrapValues = new MaterialScrapValueCollection();
            // InitializeInternalLists runs after every assignment above, so if it reads any of
            // these properties it sees the new empty instances and not the old ones.
            InitializeInternalLists();
            // Weight and amount read-outs carry four decimals, while price read-outs below carry
            // two. This one is labelled through a token name, so the translation is looked up by
            // that name when it is used.
            VisualTotalWeightOnTop = new ExtraInformationTypedValue
			{
				DataTypeName = NorrorelDataType.Numeric.Name,
				NumberOfDecimals = 4,
				ValueDescriptionTokenName = FormulaTemplateInformationOnTopProperty.TotalWeight.TranslateToken.Name,
				InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.TotalWeight
			};

			// Net weight uses the same shape as total weight but reports the NetWeight property.
			VisualNetWeightOnTop = new ExtraInformationTypedValue
			{
				DataTypeName = NorrorelDataType.Numeric.Name,
				NumberOfDecimals = 4,
				ValueDescriptionTokenName = FormulaTemplateInformationOnTopProperty.NetWeight.TranslateToken.Name,
				InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.NetWeight
			};
			// Basis variant: the label is built once here as the translated TotalWeight text, a
			// space, and the basis postfix, for example "<total weight text> <basis postfix>".
			// Because the string is assembled now, later changes to either token's translated
			// value do not reach it. No ValueDescriptionTokenName is set, so DescriptionOvl is the
			// only label this object receives here.
			VisualBasisWeightOnTop = new ExtraInformationTypedValue
			{
				DataTypeName = NorrorelDataType.Numeric.Name,
				NumberOfDecimals = 4,				
				DescriptionOvl=FormulaTemplateInformationOnTopProperty.TotalWeight.TranslateToken.TokenTranslatedValue + " " + BestmixToken.UILabel_PostfixBasis.TokenTranslatedValue,
				InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.TotalWeight
			};
			// Concentrate variant of the weight read-out. Like the basis one it reports the
			// TotalWeight property, so three read-outs point at TotalWeight and differ only in
			// their label.
			VisualConcentrateWeightOnTop = new ExtraInformationTypedValue
			{
				DataTypeName = NorrorelDataType.Numeric.Name,
				NumberOfDecimals = 4,
				DescriptionOvl=FormulaTemplateInformationOnTopProperty.TotalWeight.TranslateToken.TokenTranslatedValue + " " + BestmixToken.UILabel_PostfixConcentrate.TokenTranslatedValue,				
				InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.TotalWeight
			};
			// Total amount follows the same pattern as total weight: four decimals and a
			// token-name label. Its basis and concentrate variants follow.
			VisualTotalAmountOnTop = new ExtraInformationTypedValue
			{
				DataTypeName = NorrorelDataType.Numeric.Name,
				NumberOfDecimals = 4,
				ValueDescriptionTokenName = FormulaTemplateInformationOnTopProperty.TotalAmount.TranslateToken.Name,
				InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.TotalAmount
			};
			// The label is fixed text made of the TotalAmount translation and the basis postfix,
			// built when this method runs.
			VisualBasisAmountOnTop = new ExtraInformationTypedValue
			{
				DataTypeName = NorrorelDataType.Numeric.Name,
				NumberOfDecimals = 4,
				DescriptionOvl = FormulaTemplateInformationOnTopProperty.TotalAmount.TranslateToken.TokenTranslatedValue + " " + BestmixToken.UILabel_PostfixBasis.TokenTranslatedValue,
				InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.TotalAmount
			};
			// Concentrate amount: it also reports TotalAmount, and the label ends in the
			// concentrate postfix instead of the basis one.
			VisualConcentrateAmountOnTop = new ExtraInformationTypedValue
			{
				DataTypeName = NorrorelDataType.Numeric.Name,
				NumberOfDecimals = 4,
				DescriptionOvl=FormulaTemplateInformationOnTopProperty.TotalAmount.TranslateToken.TokenTranslatedValue + " " + BestmixToken.UILabel_PostfixConcentrate.TokenTranslatedValue,	
				InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.TotalAmount
			};

			// The price list is a text read-out, so no decimal count is set.
			PricelistOnTop = new ExtraInformationTypedValue
			{
				DataTypeName = NorrorelDataType.Text.Name,
				ValueDescriptionTokenName = FormulaTemplateInformationOnTopProperty.PriceList.TranslateToken.Name,
				InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.PriceList
			};
			// Concentrate price list: it reports the same PriceList property, and its label is
			// fixed text ending in the concentrate postfix.
			ConcentratePricelistOnTop = new ExtraInformationTypedValue
			{
				DataTypeName = NorrorelDataType.Text.Name,
				DescriptionOvl = FormulaTemplateInformationOnTopProperty.PriceList.TranslateToken.TokenTranslatedValue + " " + BestmixToken.UILabel_PostfixConcentrate.TokenTranslatedValue,
				InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.PriceList
			};
			// Price read-outs use two decimals. Total, basis and concentrate prices all report the
			// TotalPrice property and differ only in their label.
			VisualTotalPriceOnTop = new ExtraInformationTypedValue
			{
				DataTypeName = NorrorelDataType.Numeric.Name,
				NumberOfDecimals = 2,
				ValueDescriptionTokenName = FormulaTemplateInformationOnTopProperty.TotalPrice.TranslateToken.Name,
				InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.TotalPrice
			};

			// The basis price label is built from the TotalPrice translation plus the basis
			// postfix at the moment this runs.
			VisualBasisPriceOnTop = new ExtraInformationTypedValue
			{
				DataTypeName = NorrorelDataType.Numeric.Name,
				NumberOfDecimals = 2,
				DescriptionOvl = FormulaTemplateInformationOnTopProperty.TotalPrice.TranslateToken.TokenTranslatedValue + " " + BestmixToken.UILabel_PostfixBasis.TokenTranslatedValue,				
				InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.TotalPrice
			};
			// The concentrate price label uses the concentrate postfix, so it stays apart from the
			// basis price in the display.
			VisualConcentratePriceOnTop = new ExtraInformationTypedValue
			{
				DataTypeName = NorrorelDataType.Numeric.Name,
				NumberOfDecimals = 2,
				DescriptionOvl = FormulaTemplateInformationOnTopProperty.TotalPrice.TranslateToken.TokenTranslatedValue + " " + BestmixToken.UILabel_PostfixConcentrate.TokenTranslatedValue,				
				InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.TotalPrice
			};
			// Price per reference nutrient, labelled through the TotalPricePerRefNutr token.
			VisualPricePerReferenceNutrientOnTop = new ExtraInformationTypedValue
			{
				DataTypeName = NorrorelDataType.Numeric.Name,
				NumberOfDecimals = 2,
				ValueDescriptionTokenName = FormulaTemplateInformationOnTopProperty.TotalPricePerRefNutr.TranslateToken.Name,
				InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.TotalPricePerRefNutr
			};
			// This read-out reports a separate property,
			// TotalPricePerRefNutrRelativeToTotalWeight, and is not a variant of the one above.
			VisualTotalPricePerReferenceNutrientOnTop = new ExtraInformationTypedValue
			{
				DataTypeName = NorrorelDataType.Numeric.Name,
				NumberOfDecimals = 2,
				ValueDescriptionTokenName = FormulaTemplateInformationOnTopProperty.TotalPricePerRefNutrRelativeToTotalWeight.TranslateToken.Name,
				InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.TotalPricePerRefNutrRelativeToTotalWeight
			};
			// Basis variant of the price per reference nutrient; it reports TotalPricePerRefNutr
			// and carries a fixed label.
			VisualBasisPricePerReferenceNutrientOnTop = new ExtraInformationTypedValue
			{
				DataTypeName = NorrorelDataType.Numeric.Name,
				NumberOfDecimals = 2,
				DescriptionOvl = FormulaTemplateInformationOnTopProperty.TotalPricePerRefNutr.TranslateToken.TokenTranslatedValue + " " + BestmixToken.UILabel_PostfixBasis.TokenTranslatedValue,				
				InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.TotalPricePerRefNutr
			};
			// Concentrate variant of the price per reference nutrient; it reports the same
			// property with the concentrate postfix.
			VisualConcentratePricePerReferenceNutrientOnTop = new ExtraInformationTypedValue
			{
				DataTypeName = NorrorelDataType.Numeric.Name,
				NumberOfDecimals = 2,
				DescriptionOvl = FormulaTemplateInformationOnTopProperty.TotalPricePerRefNutr.TranslateToken.TokenTranslatedValue + " " + BestmixToken.UILabel_PostfixConcentrate.TokenTranslatedValue,				
				InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.TotalPricePerRefNutr
			};
			// Price on product, two decimals. Its basis and concentrate variants follow further
			// below, after the product price and overlay price read-outs.
			VisualTotalPriceOnProductOnTop = new ExtraInformationTypedValue
			{
				DataTypeName = NorrorelDataType.Numeric.Name,
				NumberOfDecimals = 2,
				ValueDescriptionTokenName = FormulaTemplateInformationOnTopProperty.TotalPriceOnProduct.TranslateToken.Name,
				InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.TotalPriceOnProduct
			};
			// The product price read-out and its concentrate variant both report the ProductPrice
			// property.
			VisualProductPriceOnTop = new ExtraInformationTypedValue
			{
				DataTypeName = NorrorelDataType.Numeric.Name,
				NumberOfDecimals = 2,
				ValueDescriptionTokenName = FormulaTemplateInformationOnTopProperty.ProductPrice.TranslateToken.Name,
				InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.ProductPrice
			};
			// Concentrate product price with a fixed label. No basis variant of the product price
			// is built in this method.
			VisualConcentrateProductPriceOnTop = new ExtraInformationTypedValue
			{
				DataTypeName = NorrorelDataType.Numeric.Name,
				NumberOfDecimals = 2,
				DescriptionOvl = FormulaTemplateInformationOnTopProperty.ProductPrice.TranslateToken.TokenTranslatedValue + " " + BestmixToken.UILabel_PostfixConcentrate.TokenTranslatedValue,				
				InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.ProductPrice
			};
			// VisualMBPriceOnTop takes its fixed label straight from the MBPrice translation with
			// no postfix appended.
			VisualMBPriceOnTop = new ExtraInformationTypedValue
			{
				DataTypeName = NorrorelDataType.Numeric.Name,
				NumberOfDecimals = 2,
				DescriptionOvl = FormulaTemplateInformationOnTopProperty.MBPrice.TranslateToken.TokenTranslatedValue,				
				InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.MBPrice
			};
			// Overlay price, labelled through its token name.
			VisualOverlayPriceOnTop = new ExtraInformationTypedValue
			{
				DataTypeName = NorrorelDataType.Numeric.Name,
				NumberOfDecimals = 2,
				ValueDescriptionTokenName = FormulaTemplateInformationOnTopProperty.OverlayPrice.TranslateToken.Name,
				InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.OverlayPrice
			};

			// Basis variant of the price on product, placed here after the overlay price; it
			// reports TotalPriceOnProduct.
			VisualBasisPriceOnProductOnTop = new ExtraInformationTypedValue
			{
				DataTypeName = NorrorelDataType.Numeric.Name,
				NumberOfDecimals = 2,
				DescriptionOvl = FormulaTemplateInformationOnTopProperty.TotalPriceOnProduct.TranslateToken.TokenTranslatedValue + " " + BestmixToken.UILabel_PostfixBasis.TokenTranslatedValue,
				InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.TotalPriceOnProduct
			};
			// Concentrate variant of the price on product; it reports TotalPriceOnProduct with the
			// concentrate postfix.
			VisualConcentratePriceOnProductOnTop = new ExtraInformationTypedValue
			{
				DataTypeName = NorrorelDataType.Numeric.Name,
				NumberOfDecimals = 2,
				DescriptionOvl = FormulaTemplateInformationOnTopProperty.TotalPriceOnProduct.TranslateToken.TokenTranslatedValue + " " + BestmixToken.UILabel_PostfixConcentrate.TokenTranslatedValue,
				InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.TotalPriceOnProduct
			};
			// The concentrate evaporation read-out sets "%" as its unit text as well as its label,
			// so the unit is shown even though the label is fixed text.
			VisualConcentrateEvaporationOnTop = new ExtraInformationTypedValue
			{
				DataTypeName = NorrorelDataType.Numeric.Name,
				NumberOfDecimals = 2,
				DescriptionOvl = FormulaTemplateInformationOnTopProperty.Evaporation.TranslateToken.TokenTranslatedValue + " " + BestmixToken.UILabel_PostfixConcentrate.TokenTranslatedValue,
                UnitDescriptionOvl = "%",
				InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.Evaporation
			};
			// Optimisation status is shown as text, so it has no decimal count.
			OptimizationStatusOnTop = new ExtraInformationTypedValue
			{
				DataTypeName = NorrorelDataType.Text.Name,
				ValueDescriptionTokenName = FormulaTemplateInformationOnTopProperty.OptimizationStatus.TranslateToken.Name,
				InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.OptimizationStatus
			};
			// The reference nutrient read-outs set only a numeric type and a property. No decimals
			// or label are given here, so these fields keep whatever the object holds by default.
			ReferenceNutrientOnTop = new ExtraInformationTypedValue
			{
				DataTypeName = NorrorelDataType.Numeric.Name,
				InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.ReferenceNutrient
			};
			// Absolute form of the reference nutrient; it is set up the same way, with no decimals
			// or label.
			ReferenceNutrientAbsoluteOnTop = new ExtraInformationTypedValue
			{
				DataTypeName = NorrorelDataType.Numeric.Name,
				InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.ReferenceNutrientAbsolute
			};
			// Reference nutrient on product; it also has only a type and a property.
			ReferenceNutrientOnProductOnTop = new ExtraInformationTypedValue
			{
				DataTypeName = NorrorelDataType.Numeric.Name,
				InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.ReferenceNutrientOnProduct
			};
			// Reference nutrient on dry matter, set up the same way.
			ReferenceNutrientOnDryMatterOnTop = new ExtraInformationTypedValue
			{
				DataTypeName = NorrorelDataType.Numeric.Name, 
				InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.ReferenceNutrientOnDryMatter
			};
			// Reference nutrient on volume, the last of the five read-outs set up this way.
			ReferenceNutrientOnVolumeOnTop = new ExtraInformationTypedValue
			{
				DataTypeName = NorrorelDataType.Numeric.Name,
				InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.ReferenceNutrientOnVolume
			};
			// Batch weight uses two decimals, unlike the four-decimal weight read-outs above.
			VisualBatchWeightOnTop = new ExtraInformationTypedValue
			{
				DataTypeName = NorrorelDataType.Numeric.Name,
				NumberOfDecimals = 2,
				ValueDescriptionTokenName =  FormulaTemplateInformationOnTopProperty.BatchWeight.TranslateToken.Name,
				InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.BatchWeight
			};
			// Density, two decimals, labelled through its token.
			VisualDensityOnTop = new ExtraInformationTypedValue
			{
				DataTypeName = NorrorelDataType.Numeric.Name,
				NumberOfDecimals = 2,
				ValueDescriptionTokenName = FormulaTemplateInformationOnTopProperty.Density.TranslateToken.Name,
				InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.Density
			};
			// Total volume, two decimals.
			VisualTotalVolumeOnTop = new ExtraInformationTypedValue
			{
				DataTypeName = NorrorelDataType.Numeric.Name,
				NumberOfDecimals = 2,
				ValueDescriptionTokenName =  FormulaTemplateInformationOnTopProperty.TotalVolume.TranslateToken.Name,
				InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.TotalVolume
			};
			// The inclusion rate carries four decimals and a "%" unit, while its dry-matter
			// counterpart below carries two.
			VisualInclusionRateOnTop = new ExtraInformationTypedValue
			{
				DataTypeName = NorrorelDataType.Numeric.Name,
				NumberOfDecimals = 4,
				ValueDescriptionTokenName =  FormulaTemplateInformationOnTopProperty.InclusionRate.TranslateToken.Name,
				UnitDescriptionOvl = "%",
				InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.InclusionRate
			};
			// The dry-matter inclusion rate reports InclusionRateDM, shown as a percentage with
			// two decimals.
			VisualInclusionRateDMOnTop = new ExtraInformationTypedValue
			{
				DataTypeName = NorrorelDataType.Numeric.Name,
				NumberOfDecimals = 2,
				ValueDescriptionTokenName =  FormulaTemplateInformationOnTopProperty.InclusionRateDM.TranslateToken.Name,
				UnitDescriptionOvl = "%",
				InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.InclusionRateDM
			};
			// Evaporation shown as a percentage with two decimals.
			VisualEvaporationOnTop = new ExtraInformationTypedValue
			{
				DataTypeName = NorrorelDataType.Numeric.Name,
				NumberOfDecimals = 2,
				ValueDescriptionTokenName =  FormulaTemplateInformationOnTopProperty.Evaporation.TranslateToken.Name,
				UnitDescriptionOvl = "%",
				InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.Evaporation
			};
			// This read-out reports the Evaporation property, the same one used by the two
			// evaporation read-outs above. It takes its label from
			// BestmixToken.Field_EvaporationTill instead of the property's own token, and no unit
			// text is set.
			VisualEvaporationTillOnTop = new ExtraInformationTypedValue
			{
				DataTypeName = NorrorelDataType.Numeric.Name,
				NumberOfDecimals = 2,
				ValueDescriptionTokenName =  BestmixToken.Field_EvaporationTill.Name,
				InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.Evaporation
			};
			// The concentrate percentage on product is labelled from a BestmixToken field rather
			// than from the property's token, and is shown as a percentage.
			VisualPercentageConcentrateOnProduct = new ExtraInformationTypedValue
			{
				DataTypeName = NorrorelDataType.Numeric.Name,
				NumberOfDecimals = 2,
				ValueDescriptionTokenName =  BestmixToken.Field_ConcPercentage.Name,
				UnitDescriptionOvl = "%",
				InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.PercentageConcentrateOnProduct
			};
			// Concentrate percentage in dry matter, labelled the same way with its own field
			// token.
			VisualPercentageConcentrateInDm = new ExtraInformationTypedValue
			{
				DataTypeName = NorrorelDataType.Numeric.Name,
				NumberOfDecimals = 2,
				ValueDescriptionTokenName =  BestmixToken.Field_ConcPercentageDM.Name,
				UnitDescriptionOvl = "%",
				InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.PercentageConcentrateInDm
			};
			// A boolean read-out, so no decimal count or unit applies.
			UseSwingConstraintsOnTop = new ExtraInformationTypedValue
			{
				DataTypeName = NorrorelDataType.Bool.Name,
				ValueDescriptionTokenName =  BestmixToken.Field_UseSwingConstraints.Name,
				InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.UseSwingConstraints
			};
			
			// Animal type is shown as text, labelled through its token.
			AnimalTypeOnTop = new ExtraInformationTypedValue
			{
				DataTypeName = NorrorelDataType.Text.Name,
				ValueDescriptionTokenName =  FormulaTemplateInformationOnTopProperty.AnimalType.TranslateToken.Name,
				InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.AnimalType
			};
			// Historical product price, two decimals.
			VisualHistoricalProductPriceOnTop = new ExtraInformationTypedValue
			{
				DataTypeName = NorrorelDataType.Numeric.Name,
				NumberOfDecimals = 2,
				ValueDescriptionTokenName =  FormulaTemplateInformationOnTopProperty.HistoricalProductPrice.TranslateToken.Name,
				InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.HistoricalProductPrice
			};
			// Production cost, two decimals; the margin and added cost read-outs that follow share
			// this shape.
			VisualProductionCostOnTop = new ExtraInformationTypedValue
			{
				DataTypeName = NorrorelDataType.Numeric.Name,
				NumberOfDecimals = 2,
				ValueDescriptionTokenName = FormulaTemplateInformationOnTopProperty.ProductionCost.TranslateToken.Name,
				InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.ProductionCost
			};
			// Margin, labelled through its own token.
			VisualMarginOnTop = new ExtraInformationTypedValue
			{
				DataTypeName = NorrorelDataType.Numeric.Name,
				NumberOfDecimals = 2,
				ValueDescriptionTokenName = FormulaTemplateInformationOnTopProperty.Margin.TranslateToken.Name,
				InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.Margin
			};
			// Added cost, two decimals.
			VisualAddedCostOnTop = new ExtraInformationTypedValue
			{
				DataTypeName = NorrorelDataType.Numeric.Name,
				NumberOfDecimals = 2,
				ValueDescriptionTokenName = FormulaTemplateInformationOnTopProperty.AddedCost.TranslateToken.Name,
				InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.AddedCost
			};
			VisualAddedCostConcentrateOnTop = new ExtraInformationTypedValue
			{
				DataTypeName = NorrorelDataType.Numeric.Name,
				NumberOfDecimals = 2,
				ValueDescriptionTokenName = FormulaTemplateInformationOnTopProperty.AddedCostConcentrate.TranslateToken.Name,	
				InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.AddedCost
			};
			// Forecast value is the last read-out built. Like the other prices and costs it uses
			// two decimals and a token-name label.
			ForecastValueOnTop = new ExtraInformationTypedValue
			{
				DataTypeName = NorrorelDataType.Numeric.Name,
				NumberOfDecimals = 2,
				ValueDescriptionTokenName = FormulaTemplateInformationOnTopProperty.ForecastValue.TranslateToken.Name,	
				InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.ForecastValue
			};
		}
	}
}
