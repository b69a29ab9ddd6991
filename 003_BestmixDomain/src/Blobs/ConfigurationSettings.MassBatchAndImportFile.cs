using System;
using System.Runtime.CompilerServices;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.DomainInterfaces;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
	public sealed partial class ConfigurationSettings : BlobObject, IImportExportOptions
	{
		#region Properties
		
		/// <summary>
		/// Every setter returns early when the value is unchanged, so repeated assignment raises no
		/// property-change events and does not mark the object as changed.
		/// </summary>
		[JsonProperty("PPMBSSaIP")]
		[DatabaseField]
		public bool PPMBSubSaveAsIngredientPrice 
		{
			get => rnq;
			set
			{
				if (rnq == value)
					return;
				rnq = value;
				NotifyOfPropertyChange(() => PPMBSubSaveAsIngredientPrice);
			}
		}
		
		/// <summary>
		/// The JSON keys are short, fixed names that stored settings are read back by. Renaming a
		/// property is harmless, but changing a key makes previously saved values load as defaults.
		/// </summary>
		[JsonProperty("PPMBSSaiPL")]
		[ProtectedField]
		[FieldToken("Field_Pricelist")]
        [DatabaseField]
		public int? PPMBSubSaveAsIngredientPriceListId 
		{
			get => rnr;
			set 
			{
				if (rnr == value) return;
				rnr = value; 
				// The companion getter has no backing field, so this explicit notification is the
				// only way bindings learn that the resolved price list changed.
				NotifyOfPropertyChange(() => PPMBSubSaveAsIngredientPriceList);
				NotifyOfPropertyChange(() => PPMBSubSaveAsIngredientPriceListId);
			}
		}
		
		/// <summary>
		/// This is not serialized and is rebuilt from the Id each time, so it always reflects the
		/// current Id.
		/// </summary>
		[JsonIgnore]
		public ListIngredientPricelist PPMBSubSaveAsIngredientPriceList => GetListObject<ListIngredientPricelist>(PPMBSubSaveAsIngredientPriceListId);
		
		[JsonProperty("PPMBRGR")]
		[DatabaseField]
		public bool PPMBRecipeGenerateReports 
		{
			get => rns;
			set
			{
				if (rns == value)
					return;
				rns = value;
				NotifyOfPropertyChange(() => PPMBRecipeGenerateReports);
			}
		}
		
		[JsonProperty("PPMBSRGR")]
		[DatabaseField]
		public bool PPMBSubRecipeGenerateReports 
		{
			get => rnt;
			set
			{
				if (rnt == value)
					return;
				rnt = value;
				NotifyOfPropertyChange(() => PPMBSubRecipeGenerateReports);
			}
		}
		
		[JsonProperty("PPMBRGPR")]
		[DatabaseField]
		public bool PPMBRecipeGeneratePricesReport 
		{
			get => rnu;
			set
			{
				if (rnu == value)
					return;
				rnu = value;
				NotifyOfPropertyChange(() => PPMBRecipeGeneratePricesReport);
			}
		}
		
		/// <summary>
		/// Three settings share the Field_ReportConfiguration token and the same list type, yet
		/// each keeps its own Id: prices report, consumption report and project export.
		/// </summary>
		[JsonProperty("RPRepC")]
		[ProtectedField]
		[FieldToken("Field_ReportConfiguration")]
        [DatabaseField]
		public int? RecipePricesReportConfigurationId 
		{
			get => rnv;
			set 
			{
				if (rnv == value) return;
				rnv = value; 
				NotifyOfPropertyChange(() => RecipePricesReportConfiguration);
				NotifyOfPropertyChange(() => RecipePricesReportConfigurationId);
			}
		}
		
		[JsonIgnore]
		public ListConfiguration RecipePricesReportConfiguration => GetListObject<ListConfiguration>(RecipePricesReportConfigurationId);
		
		[JsonProperty("PPMBRGCR")]
		[DatabaseField]
		public bool PPMBRecipeGenerateConsumptionReport 
		{
			get => rnw;
			set
			{
				if (rnw == value)
					return;
				rnw = value;
				NotifyOfPropertyChange(() => PPMBRecipeGenerateConsumptionReport);
			}
		}
		
		[JsonProperty("RCRepC")]
		[ProtectedField]
		[FieldToken("Field_ReportConfiguration")]
        [DatabaseField]
		public int? RecipeConsumptionReportConfigurationId 
		{
			get => rnx;
			set 
			{
				if (rnx == value) return;
				rnx = value; 
				NotifyOfPropertyChange(() => RecipeConsumptionReportConfiguration);
				NotifyOfPropertyChange(() => RecipeConsumptionReportConfigurationId);
			}
		}
		
		[JsonIgnore]
		public ListConfiguration RecipeConsumptionReportConfiguration => GetListObject<ListConfiguration>(RecipeConsumptionReportConfigurationId);
		
		[JsonProperty("PPMBEMP")]
		[DatabaseField]
		public bool PPMBExportMultiblendProject 
		{
			get => rny;
			set
			{
				if (rny == value)
					return;
				rny = value;
				NotifyOfPropertyChange(() => PPMBExportMultiblendProject);
			}
		}
		
		[JsonProperty("PPMBEMPC")]
		[ProtectedField]
		[FieldToken("Field_ReportConfiguration")]
        [DatabaseField]
		public int? PPMBExportMultiblendProjectConfigurationId 
		{
			get => rnz;
			set 
			{
				if (rnz == value) return;
				rnz = value; 
				NotifyOfPropertyChange(() => PPMBExportMultiblendProjectConfiguration);
				NotifyOfPropertyChange(() => PPMBExportMultiblendProjectConfigurationId);
			}
		}
		
		[JsonIgnore]
		public ListConfiguration PPMBExportMultiblendProjectConfiguration => GetListObject<ListConfiguration>(PPMBExportMultiblendProjectConfigurationId);
		
		[JsonProperty("PPMBSRP")]
		[DatabaseField]
		public bool PPMBSaveRecipePrice 
		{
			get => roa;
			set
			{
				if (roa == value)
					return;
				roa = value;
				NotifyOfPropertyChange(() => PPMBSaveRecipePrice);
			}
		}
		
		[JsonProperty("PPMBSSRP")]
		[DatabaseField]
		public bool PPMBSaveSubRecipePrice 
		{
			get => rob;
			set
			{
				if (rob == value)
					return;
				rob = value;
				NotifyOfPropertyChange(() => PPMBSaveSubRecipePrice);
			}
		}
		
		/// <summary>
		/// The recipe and sub-recipe report definitions resolve to ListConfiguration, the same list
		/// type as the report configurations, through their own field token.
		/// </summary>
		[JsonProperty("PPMBRRD")]
		[ProtectedField]
		[FieldToken("Field_ReportDefinition")]
        [DatabaseField]
		public int? RecipeReportDefinitionId 
		{
			get => roc;
			set 
			{
				if (roc == value) return;
				roc = value; 
				NotifyOfPropertyChange(() => RecipeReportDefinition);
				NotifyOfPropertyChange(() => RecipeReportDefinitionId);
			}
		}
		
		[JsonIgnore]
		public ListConfiguration RecipeReportDefinition => GetListObject<ListConfiguration>(RecipeReportDefinitionId);
		
		[JsonProperty("PPMBSRRD")]
		[ProtectedField]
		[FieldToken("Field_ReportDefinition")]
        [DatabaseField]
		public int? SubRecipeReportDefinitionId 
		{
			get => rod;
			set 
			{
				if (rod == value) return;
				rod = value; 
				NotifyOfPropertyChange(() => SubRecipeReportDefinition);
				NotifyOfPropertyChange(() => SubRecipeReportDefinitionId);
			}
		}
		
		[JsonIgnore]
		public ListConfiguration SubRecipeReportDefinition => GetListObject<ListConfiguration>(SubRecipeReportDefinitionId);
		
		/// <summary>
		/// The main recipe, sub-recipe and post-processing price lists all resolve to
		/// ListRecipePricelist. Only the Id selects which entry is used.
		/// </summary>
		[JsonProperty("PPMBRPLI")]
		[ProtectedField]
		[FieldToken("Field_RecipePricelist")]
        [DatabaseField]
		public int? PPMBRecipePriceListId 
		{
			get => roe;
			set 
			{
				if (roe == value) return;
				roe = value; 
				NotifyOfPropertyChange(() => PPMBRecipePriceList);
				NotifyOfPropertyChange(() => PPMBRecipePriceListId);
			}
		}
		
		[JsonIgnore]
		public ListRecipePricelist PPMBRecipePriceList => GetListObject<ListRecipePricelist>(PPMBRecipePriceListId);
		
		[JsonProperty("PPMBSRPLI")]
		[ProtectedField]
		[FieldToken("Field_RecipePricelist")]
        [DatabaseField]
		public int? PPMBSubRecipePriceListId 
		{
			get => rof;
			set 
			{
				if (rof == value) return;
				rof = value; 
				NotifyOfPropertyChange(() => PPMBSubRecipePriceList);
				NotifyOfPropertyChange(() => PPMBSubRecipePriceListId);
			}
		}
		
		[JsonIgnore]
		public ListRecipePricelist PPMBSubRecipePriceList => GetListObject<ListRecipePricelist>(PPMBSubRecipePriceListId);
		
		/// <summary>
		/// This price list is kept separately from the multi-blend recipe and sub-recipe price
		/// lists above, even though all three share the same list type and token.
		/// </summary>
		[JsonProperty("PPPRLI")]
		[ProtectedField]
		[FieldToken("Field_RecipePricelist")]
        [DatabaseField]
		public int? PostProcessingRecipePricelistId 
		{
			get => rog;
			set 
			{
				if (rog == value) return;
				rog = value; 
				NotifyOfPropertyChange(() => PostProcessingRecipePricelist);
				NotifyOfPropertyChange(() => PostProcessingRecipePricelistId);
			}
		}
		
		[JsonIgnore]
		public ListRecipePricelist PostProcessingRecipePricelist => GetListObject<ListRecipePricelist>(PostProcessingRecipePricelistId);
		
		/// <summary>
		/// The enum is stored by name, not value, so renaming a member of BestmixIngredientSaveAs
		/// changes what stored names resolve to. Ordinal comparison means a change in letter case
		/// alone still counts as a change and raises notifications.
		/// </summary>
		[JsonProperty("PPMBAnaM")]
		[EnumNameField("PPMBAnalysisMode")]
        [DatabaseField]
		public string PPMBAnalysisModeName 
		{
			get => roh;
			set
			{
				if (string.Equals(roh, value, StringComparison.Ordinal))
					return;
				roh = value;
				NotifyOfPropertyChange(() => PPMBAnalysisMode);
				NotifyOfPropertyChange(() => PPMBAnalysisModeName);
			}
		}
		
		[JsonIgnore]
		public BestmixIngredientSaveAs PPMBAnalysisMode => BestmixIngredientSaveAs.GetByName(PPMBAnalysisModeName);
		
		[JsonProperty("PPMBPrM")]
		[EnumNameField("PPMBPriceMode")]
        [DatabaseField]
		public string PPMBPriceModeName 
		{
			get => roi;
			set
			{
				if (string.Equals(roi, value, StringComparison.Ordinal))
					return;
				roi = value;
				NotifyOfPropertyChange(() => PPMBPriceMode);
				NotifyOfPropertyChange(() => PPMBPriceModeName);
			}
		}
		
		[JsonIgnore]
		public BestmixIngredientSaveAs PPMBPriceMode => BestmixIngredientSaveAs.GetByName(PPMBPriceModeName);
		
		[JsonProperty("PPMBSubAnaM")]
		[EnumNameField("PPMBSubAnalysisMode")]
        [DatabaseField]
		public string PPMBSubAnalysisModeName 
		{
			get => roj;
			set
			{
				if (string.Equals(roj, value, StringComparison.Ordinal))
					return;
				roj = value;
				NotifyOfPropertyChange(() => PPMBSubAnalysisMode);
				NotifyOfPropertyChange(() => PPMBSubAnalysisModeName);
			}
		}
		
		[JsonIgnore]
		public BestmixIngredientSaveAs PPMBSubAnalysisMode => BestmixIngredientSaveAs.GetByName(PPMBSubAnalysisModeName);
		
		[JsonProperty("PPMBSubPrM")]
		[EnumNameField("PPMBSubPriceMode")]
        [DatabaseField]
		public string PPMBSubPriceModeName 
		{
			get => rok;
			set
			{
				if (string.Equals(rok, value, StringComparison.Ordinal))
					return;
				rok = value;
				NotifyOfPropertyChange(() => PPMBSubPriceMode);
				NotifyOfPropertyChange(() => PPMBSubPriceModeName);
			}
		}
		
		/// <summary>
		/// Equals is used here rather than ==, so a new collection instance that compares equal to
		/// the current one is dropped without a notification.
		/// </summary>
		[DatabaseField]
		[JsonProperty("PPMBps")]
		public PostProcessingMultiblendProductSettingsCollection PostProcessingMultiblendProductSettings 
		{
			get => rol;
			set
			{
				if (Equals(rol, value)) return;
				rol = value;
				NotifyOfPropertyChange(() => PostProcessingMultiblendProductSettings);
			}
		}
		
		/// <summary>
		/// This is derived from PPMBSubPriceModeName in the same way as the other mode properties,
		/// even though it is declared after the product settings collection.
		/// </summary>
		[JsonIgnore]
		public BestmixIngredientSaveAs PPMBSubPriceMode => BestmixIngredientSaveAs.GetByName(PPMBSubPriceModeName);
		
		/// <summary>
		/// The task definition reference uses the generic TranslateToken field token rather than a
		/// dedicated label.
		/// </summary>
		[JsonProperty("PPMBT")]
		[ProtectedField]
		[FieldToken("Field_TaskDefinition")]
        [DatabaseField]
		public int? PPMBTaskDefinitionId 
		{
			get => rom;
			set 
			{
				if (rom == value) return;
				rom = value; 
				NotifyOfPropertyChange(() => PPMBTaskDefinition);
				NotifyOfPropertyChange(() => PPMBTaskDefinitionId);
			}
		}
		
		[JsonIgnore]
		public ListTaskDefinition PPMBTaskDefinition => GetListObject<ListTaskDefinition>(PPMBTaskDefinitionId);
		
		/// <summary>
		/// Unlike its neighbours, this flag has only a JSON key and no DatabaseField attribute. Its
		/// value is carried only by the serialized "WI" entry.
		/// </summary>
		[JsonProperty("WI")]
		public bool TaskDefinitionImport 
		{
			get => ron;
			set
			{
				if (ron == value)
					return;
				ron = value;
				NotifyOfPropertyChange(() => TaskDefinitionImport);
			}
		}
		
		/// <summary>
		/// The template is resolved as a ListIngredientTemplate from this Id.
		/// </summary>
		[JsonProperty("TFNI")]
		[ProtectedField]
		[FieldToken("UiLabel_TemplateForNewIngredients")]
        [DatabaseField]
		public int? TemplateForNewIngredientsId 
		{
			get => roo;
			set 
			{
				if (roo == value) return;
				roo = value; 
				NotifyOfPropertyChange(() => TemplateForNewIngredients);
				NotifyOfPropertyChange(() => TemplateForNewIngredientsId);
			}
		}
		
		[JsonIgnore]
		public ListIngredientTemplate TemplateForNewIngredients => GetListObject<ListIngredientTemplate>(TemplateForNewIngredientsId);
		
		/// <summary>
		/// Besides the layout itself, the setter notifies MapToAllLanguagesIfEntityNew, which
		/// depends on the chosen layout. Any other member derived from the layout must be added to
		/// that notification list too.
		/// </summary>
		[JsonProperty("ILayout")]
		[DatabaseField]
		[EnumNameField(nameof(ImportFileLayout))]
		public string ImportFileLayoutName 
		{
			get => rop;
			set
			{
				if (string.Equals(rop, value, StringComparison.Ordinal))
					return;
				rop = value;
				NotifyOfPropertyChange(() => ImportFileLayout);
				// Without this notification, bindings to the language-mapping flag would keep
				// showing the value for the previous layout.
				NotifyOfPropertyChange(() => MapToAllLanguagesIfEntityNew);
				NotifyOfPropertyChange(() => ImportFileLayoutName);
			}
		}
		
		[JsonIgnore]
		public BestmixImportExportFileLayoutType ImportFileLayout => BestmixImportExportFileLayoutType.GetByName(ImportFileLayoutName);
		
		[JsonProperty("IFile")]
		[FieldToken("UiLabel_ImportFile")]
        [DatabaseField]
		public string ImportFile 
		{
			get => roq;
			set
			{
				if (string.Equals(roq, value, StringComparison.Ordinal))
					return;
				roq = value;
				NotifyOfPropertyChange(() => ImportFile);
			}
		}
		
		/// <summary>
		/// The currency and the three weight units in the import file all resolve through ListUnit,
		/// so any unit Id type-checks here. Which kind of unit fits is not enforced by this class.
		/// </summary>
		[JsonProperty("ICur")]
		[DatabaseField]
		[ProtectedField]
		[FieldToken("UiLabel_CurrencyInFile")]
		public int? ImportCurrencyId 
		{
			get => ror;
			set 
			{
				if (ror == value) return;
				ror = value; 
				NotifyOfPropertyChange(() => ImportCurrency);
				NotifyOfPropertyChange(() => ImportCurrencyId);
			}
		}
		
		[JsonIgnore]
		public ListUnit ImportCurrency => GetListObject<ListUnit>(ImportCurrencyId);
		
		[JsonProperty("IWU")]
		[DatabaseField]
		[ProtectedField]
		[FieldToken("UiLabel_WeightUnitInFile")]
		public int? ImportWeightUnitId 
		{
			get => ros;
			set 
			{
				if (ros == value) return;
				ros = value; 
				NotifyOfPropertyChange(() => ImportWeightUnit);
				NotifyOfPropertyChange(() => ImportWeightUnitId);
			}
		}
		
		[JsonIgnore]
		public ListUnit ImportWeightUnit => GetListObject<ListUnit>(ImportWeightUnitId);
		
		[JsonProperty("IPWU")]
		[DatabaseField]
		[ProtectedField]
		[FieldToken("UiLabel_PriceWeightUnitInFile")]
		public int? ImportPriceWeightUnitId 
		{
			get => rot;
			set 
			{
				if (rot == value) return;
				rot = value; 
				NotifyOfPropertyChange(() => ImportPriceWeightUnit);
				NotifyOfPropertyChange(() => ImportPriceWeightUnitId);
			}
		}
		
		[JsonIgnore]
		public ListUnit ImportPriceWeightUnit => GetListObject<ListUnit>(ImportPriceWeightUnitId);
		
		[JsonProperty("ICWU")]
		[DatabaseField]
		[ProtectedField]
		[FieldToken("UiLabel_ConsumptionWeightUnitInFile")]
		public int? ImportConsumptionWeightUnitId 
		{
			get => rou;
			set 
			{
				if (rou == value) return;
				rou = value; 
				NotifyOfPropertyChange(() => ImportConsumptionWeightUnit);
				NotifyOfPropertyChange(() => ImportConsumptionWeightUnitId);
			}
		}
		
		[JsonIgnore]
		public ListUnit ImportConsumptionWeightUnit => GetListObject<ListUnit>(ImportConsumptionWeightUnitId);
		
		/// <summary>
		/// This is a plain flag whose JSON key and label refer to creating a new ingredient price
		/// list on import.
		/// </summary>
		[JsonProperty("INewIP")]
        [FieldToken("UiLabel_CreateNewIngredientPriceList")]
        [DatabaseField]
		public bool ImportCreateNew 
		{
			get => rov;
			set
			{
				if (rov == value)
					return;
				rov = value;
				NotifyOfPropertyChange(() => ImportCreateNew);
			}
		}
		
		/// <summary>
		/// The analysis and allergen clear-before-update flags are independent, so either one can
		/// be set without the other.
		/// </summary>
		[JsonProperty("DAVBU")]
		[FieldToken("UiLabel_DeleteAnalysisValuesBeforeUpdate")]
        [DatabaseField]
		public bool DeleteAnalysisValuesBeforeUpdate 
		{
			get => rox;
			set
			{
				if (rox == value)
					return;
				rox = value;
				NotifyOfPropertyChange(() => DeleteAnalysisValuesBeforeUpdate);
			}
		}
		
		[JsonProperty("DALVBU")]
		[FieldToken("UiLabel_DeleteAllergenValuesBeforeUpdate")]
        [DatabaseField]
		public bool DeleteAllergenValuesBeforeUpdate 
		{
			get => roy;
			set
			{
				if (roy == value)
					return;
				roy = value;
				NotifyOfPropertyChange(() => DeleteAllergenValuesBeforeUpdate);
			}
		}
		
		#endregion Properties
	}
}
