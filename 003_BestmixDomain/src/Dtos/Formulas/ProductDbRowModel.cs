/*
 * Holds one product record as flat columns, with most nested data kept as raw JSON strings, and
 * turns it into a ProductRowModel through ToRowModel. Every settable property is copied across,
 * some of them under a Formula-prefixed name. Only the material constraints and composition JSON
 * are parsed into collections during that copy. The nullable flags BlockedRecipe and
 * IgnoreIngredientRehydrationFactor become false when empty. Timestamp must hold at least eight
 * bytes before ToRowModel is called, because it is converted into the Ts string.
 */
namespace Bestmix.Domain.Dtos.Formulas
{
  using System;
  using Norrorel.Framework.NorrorelEnums;
  using Norrorel.Framework.DomainObjectInterfaces;
  using Norrorel.Framework.Extensions;
  using Bestmix.Domain.Blobs;
  using Bestmix.Domain.DomainTypes;
  using Newtonsoft.Json;
  public class ProductDbRowModel:IFullRowModel
    {

      /// <summary>
      /// Computed on every read rather than stored, so it needs no setter and JsonIgnore keeps it
      /// out of serialized rows; every instance reports BestmixDomainType.Product whatever
      /// DomainSubTypeName holds.
      /// </summary>
      [JsonIgnore]
      public NorrorelDomainType DomainType
      {
        get { return BestmixDomainType.Product; }
        
      }

      /// <summary>
      /// Read from DomainType each time, so it always follows the product type; it is also left out
      /// of JSON and is not copied by ToRowModel.
      /// </summary>
      [JsonIgnore]
      public string DomainTypeName
      {
        get { return DomainType.Name; }
      }
      
      
        #region Implementation of IHasId

        /// <summary>
        /// max 10 digits
        /// </summary>
        public int Id { get; set; }
		/// <summary>
		/// SqlServer only.
		/// </summary>
		public byte[] Timestamp
		{
		    get;
			set;
		}
        #endregion

        #region Implementation of IHasAuditFields

        /// <summary>
        /// max 27 length
        /// </summary>
        
        public DateTime CreatedOn
        {
            get;
            set;
        }
        /// <summary>
        /// max 20 length
        /// </summary>
        public string CreatedBy
        {
            get;
            set;
        }
        /// <summary>
        /// max 27 length
        /// </summary>
        public DateTime ModifiedOn
        {
            get;
            set;
        }
        /// <summary>
        /// max 20 length
        /// </summary>
        public string ModifiedBy
        {
            get;
            set;
        }


        #endregion

        /// <summary>
        /// Kept as JSON text and copied by ToRowModel without parsing, as are all the Json-suffixed
        /// strings other than MaterialConstraintsJson and CompositionJson.
        /// </summary>
        public string DescriptionJson
        {
            get;
            set;
        }

        public string ExtendedDescriptionJson
        {
            get;
            set;
        }

        /// <summary>
        /// max 25 length, area unique
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// max 10 digits
        /// </summary>
        public int FolderId
        {
            // Non-nullable ids such as this one hold 0 when never assigned, and ToRowModel copies
            // that 0 across unchanged rather than treating it as missing.
            get;
            set;
        }

        public int SiteId
        {
            get;
            set;
        }

        public int CustomerId
        {
            get;
            set;
        }

        public int Version
        {
            get;
            set;
        }

        public string DomainSubTypeName
        {
            get;
            set;
        }

        public int TemplateId
        {
            get;
            set;
        }

        public string LocationCode
        {
            get;
            set;
        }

        public string AnimalGroupCode
        {
            get;
            set;
        }

        public bool ActiveVersion
        {
            get;
            set;
        }

        public int AnimalTypeId
        {
            get;
            set;
        }

        /// <summary>
        /// Nullable numeric columns like this one keep null through ToRowModel; no default is put
        /// in their place, unlike BlockedRecipe and IgnoreIngredientRehydrationFactor.
        /// </summary>
        public int? FormulaIngredientPricelistId
        {
            get;
            set;
        }

        public Double? BatchWeight
        {
            get;
            set;
        }

        public Int32? ReferenceNutrientId
        {
            get;
            set;
        }

        public Double? ReferenceNutrientValue
        {
            get;
            set;
        }

        public bool OptimizeMinPricePerRefNutr
        {
            get;
            set;
        }

        public string ModelAnimalGroupName
        {
            get;
            set;
        }

        public string Memo
        {
            get;
            set;
        }

        /// <summary>
        /// Appears in ProductRowModel as FormulaParameterValuesJson; the rename happens only in
        /// ToRowModel, so follow this value through that mapping.
        /// </summary>
        public string ParameterValuesJson
        {
            get;
            set;
        }

        /// <summary>
        /// Feeds two targets in ToRowModel: the raw string goes to FormulaMaterialConstraintsJson
        /// and its parsed form goes to MaterialConstraints. When this is null, MaterialConstraints
        /// gets a new empty collection instead of null, so readers of the row model can iterate it
        /// without a null check.
        /// </summary>
        public string MaterialConstraintsJson
        {
            get;
            set;
        }

        public string NutrientConstraintsJson
        {
            get;
            set;
        }

        /// <summary>
        /// Handled like MaterialConstraintsJson: copied raw to FormulaCompositionJson and parsed
        /// into Composition, with an empty CompositionValueCollection when null.
        /// </summary>
        public string CompositionJson
        {
            get;
            set;
        }

        /// <summary>
        /// Renamed to FormulaAnalysisValuesJson in the row model and left unparsed.
        /// </summary>
        public string AnalysisValuesJson
        {
            get;
            set;
        }

        /// <summary>
        /// Goes to FormulaConsolidatedMaterialConstraintsJson as plain text; this class does not
        /// combine it with MaterialConstraintsJson.
        /// </summary>
        public string ConsolidatedMaterialConstraintsJson
        {
            get;
            set;
        }
            
        public string ListIngredientsSettingsJson
        {
            get;
            set;
        }

        public string RecipeDeclarationSettingsJson
        {
            get;
            set;
        }

        public int? FormulaFloaterId
        {
            get;
            set;
        }

        public string FormulaFloaterTypeName
        {
            get;
            set;
        }
       
        /// <summary>
        /// Mapped to FormulaMaterialInfosJson in ToRowModel.
        /// </summary>
        public string MaterialInfosJson
        {
            get;
            set;
        }

        public int? Sequence
        {
            get;
            set;
        }

        /// <summary>
        /// The internal and external constraint strings map to
        /// FormulaMaterialInternalConstraintsJson and FormulaMaterialExternalConstraintsJson
        /// respectively.
        /// </summary>
        public string MaterialInternalConstraintsJson
        {
            get;
            set;
        }

        public string MaterialExternalConstraintsJson
        {
            get;
            set;
        }

        public int? ReportCustomerId
        {
            get;
            set;
        }

        public double? OverlayPrice
        {
            get;
            set;
        }

        public bool FormulaFloaterIsConcentrate
        {
            get;
            set;
        }

        public int? CurrencyId
        {
            get;
            set;
        }
        public double? ProductionCost
        {
            get;
            set;
        }
        public double? Margin
        {
            get;
            set;
        }

        public double? AddedCost
        {
            get;
            set;
        }

        /// <summary>
        /// Mapped to FormulaMainMaterialConstraintsJson in ToRowModel.
        /// </summary>
        public string MainMaterialConstraintsJson
        {
            get;
            set;
        }

        public bool AutocorrectHighestAmount
        {
            get;
            set;
        }

        public double? InclusionRate
        {
            get;
            set;
        }

        public double? InclusionRateDM
        {
            get;
            set;
        }

        public string ConcentrateRatioConstraintsJson
        {
            get;
            set;
        }

        public int? SaveAsIngredientId
        {
            get;
            set;
        }

        public int? RecipeId
        {
            get;
            set;
        }

        public string UsePriceOptionName
        {
            get;
            set;
        }

        public string UseAnalysisOptionName
        {
            get;
            set;
        }

        public int? DimensionId
        {
            get;
            set;
        }

        public int ProductMasterId
        {
            get;
            set;
        }

        public string VersionInformationJson
        {
            get;
            set;
        }

        public DateTime? ValidFrom
        {
            get;
            set;
        }

        public DateTime? ValidTill
        {
            get;
            set;
        }

        public double? Evaporation
        {
            get;
            set;
        }

        /// <summary>
        /// Unlike the nullable Evaporation, this factor cannot be null, so a value that was never
        /// set reaches the row model as 0.
        /// </summary>
        public double FormulaEvaporationFactor
        {
            get;
            set;
        }

        public string CommunicationStatusName
        {
            get;
            set;
        }

        public string EvaporationMethodName
        {
            get;
            set;
        }

        public double? EvaporationTill
        {
            get;
            set;
        }

        /// <summary>
        /// Nullable here but not in the row model: ToRowModel turns null into false, so an unknown
        /// state reads as not blocked after conversion.
        /// </summary>
        public bool? BlockedRecipe
        {
            get;
            set;
        }

        public double? TotalPrice
        {
            get;
            set;
        }

        public double? TotalPriceOnProduct
        {
            get;
            set;
        }

        public bool CreatedBySubstitution
        {
            get;
            set;
        }

        public string DosingPlacesJson
        {
            get;
            set;
        }

        public string ConsolidatedCompositionJson
        {
            get;
            set;
        }

        public string GhsPhysicalStateName
        {
            get;
            set;
        }

        public string GhsClassificationJson
        {
            get;
            set;
        }

        public string GhsClassificationsPerIngredientJson
        {
            get;
            set;
        }

        public bool FormulaSwingUseConstraints
        {
            get;
            set;
        }

        public string SwingConstraintsJson
        {
            get;
            set;
        }

        public bool ExcludeFromSwing
        {
            get;
            set;
        }

        public string LibraryValuesJson
        {
            get;
            set;
        }

       
        public string LinkValuesJson
        {
            get;
            set;
        }

        public double? Scrap
        {
            get;
            set;
        }

        public string MaterialScrapValuesJson
        {
            get;
            set;
        }

        public int? ArticleId
        {
            get;
            set;
        }
        public int? SwingPeriod
        {
            get;
            set;
        }

        public string GhsUfiCode
        {
            get;
            set;
        }

        public bool Premix
        {
            get;
            set;
        }

        public string ApprovalStatusName
        {
            get;
            set;
        }

        public bool HasPushPullData
        {
            get;
            set;
        }

        public string AllergenValuesJson
        {
            get;
            set;
        }

        public string ClaimValuesJson
        {
            get;
            set;
        }

        public int? StatusId
        {
            get;
            set;
        }

        public string ServingsJson
        {
            get;
            set;
        }

        public bool LiquidRecipe
        {
            get;
            set;
        }

        public double? Density
        {
            get;
            set;
        }

        /// <summary>
        /// AnalysisRemarkJson and CompositionRemarkJson become FormulaAnalysisRemarkJson and
        /// FormulaCompositionRemarkJson in the row model.
        /// </summary>
        public string AnalysisRemarkJson
        {
            get;
            set;
        }

        public string CompositionRemarkJson
        {
            get;
            set;
        }

        public bool AllowManualAnalysis
        {
            get;
            set;
        }

        public string MeasureValuesJson
        {
            get;
            set;
        }

        public bool ApplyProductionParameters
        {
            get;
            set;
        }

        public int? AllergenPortionId
        {
            get;
            set;
        }

        public string PackagingSetInfoJson
        {
            get;
            set;
        }
                                  
        public string PackagingJson
        {
            get;
            set;
        }

        public string PackagingSetPropertyJson
        {
            get;
            set;
        }

        /// <summary>
        /// Mapped to FormulaMaterialExternalValuesJson, which is a different target from the one
        /// MaterialExternalConstraintsJson feeds.
        /// </summary>
        public string MaterialExternalValuesJson
        {
            get;
            set;
        }

        /// <summary>
        /// GetValueOrDefault in ToRowModel turns null into false, so null and false cannot be told
        /// apart after conversion.
        /// </summary>
        public bool? IgnoreIngredientRehydrationFactor
        {
            get;
            set;
        }

        /// <summary>
        /// Builds a new ProductRowModel from this row in a single object initializer and does not
        /// modify this object. A property added to this class reaches the row model only if it is
        /// also assigned here. Example: with BlockedRecipe null and
        /// IgnoreIngredientRehydrationFactor true, the result has BlockedRecipe false and
        /// IgnoreIngredientRehydrationFactor true.
        /// </summary>
        public ProductRowModel ToRowModel()
        {
          // Ts is the decimal text of the first eight Timestamp bytes, read by
          // BitConverter.ToInt64 in the platform byte order. A null Timestamp throws
          // ArgumentNullException, and fewer than eight bytes throws ArgumentException. Example:
          // the bytes 01 00 00 00 00 00 00 00 on a little-endian machine give "1".
          var productRowModel=new ProductRowModel()
          {
            Id=this.Id,
            Ts = BitConverter.ToInt64(Timestamp, 0).ToString(),
            CreatedOn=this.CreatedOn,
            CreatedBy=this.CreatedBy,
            ModifiedOn=this.ModifiedOn,
            ModifiedBy=this.ModifiedBy,
            DescriptionJson=this.DescriptionJson,
            ExtendedDescriptionJson=this.ExtendedDescriptionJson,
            Code=this.Code,
            FolderId=this.FolderId,
            SiteId=this.SiteId,
            CustomerId=this.CustomerId,
            Version=this.Version,
            DomainSubTypeName=this.DomainSubTypeName,
            TemplateId=this.TemplateId,
            LocationCode=this.LocationCode,
            AnimalGroupCode=this.AnimalGroupCode,
            ActiveVersion=this.ActiveVersion,
            AnimalTypeId=this.AnimalTypeId,
            FormulaIngredientPricelistId=this.FormulaIngredientPricelistId,
            BatchWeight=this.BatchWeight,
            ReferenceNutrientId=this.ReferenceNutrientId,
            ReferenceNutrientValue=this.ReferenceNutrientValue,
            OptimizeMinPricePerRefNutr=this.OptimizeMinPricePerRefNutr,
            ModelAnimalGroupName=this.ModelAnimalGroupName,
            Memo=this.Memo,
            FormulaParameterValuesJson = ParameterValuesJson,
            FormulaMaterialConstraintsJson = MaterialConstraintsJson,
            MaterialConstraints = MaterialConstraintsJson != null ? MaterialConstraintsJson.FromJson<MaterialConstraintCollection>() : new MaterialConstraintCollection(),
            FormulaNutrientConstraintsJson = NutrientConstraintsJson,
            FormulaCompositionJson = CompositionJson,
            Composition = CompositionJson != null ? CompositionJson.FromJson<CompositionValueCollection>() : new CompositionValueCollection(),
            FormulaAnalysisValuesJson = AnalysisValuesJson,
            FormulaConsolidatedMaterialConstraintsJson = ConsolidatedMaterialConstraintsJson,
            ListIngredientsSettingsJson = ListIngredientsSettingsJson, 
            RecipeDeclarationSettingsJson = RecipeDeclarationSettingsJson, 
            FormulaFloaterId = FormulaFloaterId,
            FormulaFloaterTypeName = FormulaFloaterTypeName,
            FormulaMaterialInfosJson = MaterialInfosJson,
            Sequence = Sequence,
            FormulaMaterialInternalConstraintsJson = MaterialInternalConstraintsJson,
            FormulaMaterialExternalConstraintsJson = MaterialExternalConstraintsJson,
            ReportCustomerId = ReportCustomerId,
            OverlayPrice=OverlayPrice,
            FormulaFloaterIsConcentrate=FormulaFloaterIsConcentrate,
            CurrencyId=CurrencyId,
            ProductionCost=ProductionCost,
            Margin=Margin,
            AddedCost=AddedCost,
            FormulaMainMaterialConstraintsJson=MainMaterialConstraintsJson,
            AutocorrectHighestAmount=AutocorrectHighestAmount,
            InclusionRate=InclusionRate,
            InclusionRateDM=InclusionRateDM,
            ConcentrateRatioConstraintsJson=ConcentrateRatioConstraintsJson,
            SaveAsIngredientId=SaveAsIngredientId,
            RecipeId=RecipeId,
            UsePriceOptionName=UsePriceOptionName,
            UseAnalysisOptionName = UseAnalysisOptionName,
            DimensionId=DimensionId,
            ProductMasterId=ProductMasterId,
            VersionInformationJson = VersionInformationJson,
            ValidFrom = ValidFrom,
            ValidTill = ValidTill,
            Evaporation = Evaporation,
            FormulaEvaporationFactor = FormulaEvaporationFactor,
            CommunicationStatusName = CommunicationStatusName,
            EvaporationMethodName = EvaporationMethodName,
            EvaporationTill = EvaporationTill,
            BlockedRecipe = BlockedRecipe ?? false,
            TotalPrice = TotalPrice,
            TotalPriceOnProduct = TotalPriceOnProduct,
            CreatedBySubstitution = CreatedBySubstitution,
            DosingPlacesJson = DosingPlacesJson,
            ConsolidatedCompositionJson = ConsolidatedCompositionJson,
            GhsPhysicalStateName = GhsPhysicalStateName,
            GhsClassificationJson = GhsClassificationJson,
            GhsClassificationsPerIngredientJson = GhsClassificationsPerIngredientJson,
            FormulaSwingUseConstraints = FormulaSwingUseConstraints,
            SwingConstraintsJson = SwingConstraintsJson,
            ExcludeFromSwing = ExcludeFromSwing,
            LibraryValuesJson = LibraryValuesJson,
            LinkValuesJson = LinkValuesJson,
            ArticleId = ArticleId,
            SwingPeriod = SwingPeriod,
            GhsUfiCode = GhsUfiCode,
            Premix = Premix,
            ApprovalStatusName = ApprovalStatusName,
            HasPushPullData = HasPushPullData,
            AllergenValuesJson = AllergenValuesJson,
            ClaimValuesJson = ClaimValuesJson,
            StatusId = StatusId,
            ServingsJson = ServingsJson,
            LiquidRecipe = LiquidRecipe,
            Density = Density,
            FormulaAnalysisRemarkJson=AnalysisRemarkJson,
            FormulaCompositionRemarkJson =CompositionRemarkJson,
            AllowManualAnalysis =AllowManualAnalysis,
            MeasureValuesJson= MeasureValuesJson,
            ApplyProductionParameters = ApplyProductionParameters,
            AllergenPortionId =AllergenPortionId,
            Scrap = Scrap,
            MaterialScrapValuesJson = MaterialScrapValuesJson,
            PackagingSetInfoJson = PackagingSetInfoJson,
            PackagingJson = PackagingJson,
            PackagingSetPropertyJson = PackagingSetPropertyJson,
            FormulaMaterialExternalValuesJson = MaterialExternalValuesJson,
            IgnoreIngredientRehydrationFactor = IgnoreIngredientRehydrationFactor.GetValueOrDefault()
          };
          // The parsed MaterialConstraints and Composition collections were built during this
          // call, so changing the source JSON strings afterwards does not update them.
          return productRowModel;
        }
        
    }
}
