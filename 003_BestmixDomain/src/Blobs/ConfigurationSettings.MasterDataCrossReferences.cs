using System;

using Norrorel.Framework.Blobs;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;

using Bestmix.Domain.DomainInterfaces;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs {
	public sealed partial class ConfigurationSettings : BlobObject, IImportExportOptions {
		
		/// <summary>
		/// Each cross-reference table id follows one pattern: a nullable id that is persisted,
		/// serialized under a short JSON key, and resolved on demand through a companion property
		/// ignored by JSON. Renaming a JsonProperty key breaks reading of settings already stored
		/// under the old key.
		/// </summary>
		[JsonProperty("RelDeclIngr")]
		[FieldToken("Field_DeclarationIngredient")]
		[DatabaseField()]
		[ProtectedField()]
		public int? DeclarationIngredientCrossReferenceTableId
		{
			get
			{
				return sbr;
			}
			set
			{
				// Setting an equal value returns early, so no change notifications fire and
				// listeners see no spurious dirty state.
				if (sbr == value)
				{
					return;
				}
				sbr = value;
				// The resolved-object property is notified as well as the id, because its value is
				// derived from the id and would otherwise stay stale in bound views.
				this.NotifyOfPropertyChange("DeclarationIngredientCrossReferenceTable");
				this.NotifyOfPropertyChange("DeclarationIngredientCrossReferenceTableId");
			}
		}

		/// <summary>
		/// Marked JsonIgnore so only the id is serialized; the list object is looked up again from
		/// the id each time this getter runs.
		/// </summary>
		[JsonIgnore]
		public ListCrossReferenceTable DeclarationIngredientCrossReferenceTable
		{
			get
			{
				// A null id is passed through to GetListObject, so how an unset link resolves
				// depends on that lookup; callers should expect a possibly empty result.
				return GetListObject<ListCrossReferenceTable>(DeclarationIngredientCrossReferenceTableId, true);				
			}
		}
		
		[JsonProperty("RelOrigin")]
		[FieldToken("Field_Origin")]
		[DatabaseField()]
		[ProtectedField()]
		public int? OriginCrossReferenceTableId
		{
			get
			{
				return sbs;
			}
			set
			{
				if (sbs == value)
				{
					return;
				}
				sbs = value;
				this.NotifyOfPropertyChange("OriginCrossReferenceTable");
				this.NotifyOfPropertyChange("OriginCrossReferenceTableId");
			}
		}

		[JsonIgnore]
		public ListCrossReferenceTable OriginCrossReferenceTable
		{
			get
			{
				return GetListObject<ListCrossReferenceTable>(OriginCrossReferenceTableId, true);				
			}
		}

		[JsonProperty("RelRD")]
		[FieldToken("Field_ReportDefinition")]
		[DatabaseField()]
		[ProtectedField()]
		public int? ReportDefinitionCrossReferenceTableId
		{
			get
			{
				return sbt;
			}
			set
			{
				if (sbt == value)
				{
					return;
				}
				sbt = value;
				this.NotifyOfPropertyChange("ReportDefinitionCrossReferenceTable");
				this.NotifyOfPropertyChange("ReportDefinitionCrossReferenceTableId");
			}
		}

		[JsonIgnore]
		public ListCrossReferenceTable ReportDefinitionCrossReferenceTable
		{
			get
			{
				return GetListObject<ListCrossReferenceTable>(ReportDefinitionCrossReferenceTableId, true);				
			}
		}
				
		[JsonProperty("ParCRTN")]
		[DatabaseField()]
		[EnumNameField("BestmixCrossReferenceType")]
		public string ParameterCrossReferenceTypeName
		{
			get
			{
				return sbu;
			}
			set
			{
				// The type name is compared ordinally, so names differing only in case count as a
				// change and raise notifications.
				if (string.Equals(sbu, value, StringComparison.Ordinal))
				{
					return;
				}
				sbu = value;
				// ParameterCrossReferenceId is notified even though it is not declared here; it
				// depends on this type name, the expression id and the parameter table id, so all
				// three setters must keep raising it.
				this.NotifyOfPropertyChange("ParameterCrossReferenceId");
				this.NotifyOfPropertyChange("ParameterCrossReferenceTypeName");
			}
		}

		/// <summary>
		/// Unlike the table links, this id carries no FieldToken or ProtectedField attribute, so it
		/// is handled apart from the protected cross-reference fields.
		/// </summary>
		[JsonProperty("ParExp")]
		[DatabaseField()]
		public int? ParameterExpressionId
		{
			get
			{
				return sbv;
			}
			set
			{
				if (sbv == value)
				{
					return;
				}
				sbv = value;
				// Changing the expression affects the derived parameter cross-reference, so that
				// dependent name is raised before the expression's own names.
				this.NotifyOfPropertyChange("ParameterCrossReferenceId");
				this.NotifyOfPropertyChange("ParameterExpression");
				this.NotifyOfPropertyChange("ParameterExpressionId");
			}
		}

		[JsonIgnore]
		public ListExpression ParameterExpression
		{
			get
			{
				// Resolves the expression the same way the tables are resolved, so a null or
				// unknown id behaves alike for both kinds of list object.
				return GetListObject<ListExpression>(ParameterExpressionId, true);				
			}
		}

		[JsonProperty("RelPara")]
		[FieldToken("Field_Parameter")]
		[DatabaseField()]
		[ProtectedField()]
		public int? ParameterCrossReferenceTableId
		{
			get
			{
				return sbw;
			}
			set
			{
				if (sbw == value)
				{
					return;
				}
				sbw = value;
				// The parameter table takes part in the derived parameter cross-reference as well,
				// so three names are raised here instead of the usual two.
				this.NotifyOfPropertyChange("ParameterCrossReferenceId");
				this.NotifyOfPropertyChange("ParameterCrossReferenceTable");
				this.NotifyOfPropertyChange("ParameterCrossReferenceTableId");
			}
		}

		[JsonIgnore]
		public ListCrossReferenceTable ParameterCrossReferenceTable
		{
			get
			{
				return GetListObject<ListCrossReferenceTable>(ParameterCrossReferenceTableId, true);				
			}
		}

		/// <summary>
		/// The JSON key here is an abbreviation without the Rel prefix the other links use; keep it
		/// as is so stored data keeps loading.
		/// </summary>
		[JsonProperty("DLRT")]
		[FieldToken("Field_Language")]
		[DatabaseField()]
		[ProtectedField()]
		public int? DataLanguageCrossReferenceTableId
		{
			get
			{
				return sbx;
			}
			set
			{
				if (sbx == value)
				{
					return;
				}
				sbx = value;
				this.NotifyOfPropertyChange("DataLanguageCrossReferenceTable");
				this.NotifyOfPropertyChange("DataLanguageCrossReferenceTableId");
			}
		}

		[JsonIgnore]
		public ListCrossReferenceTable DataLanguageCrossReferenceTable
		{
			get
			{
				return GetListObject<ListCrossReferenceTable>(DataLanguageCrossReferenceTableId, true);				
			}
		}
		
		/// <summary>
		/// Like DLRT above, this key breaks the Rel naming pattern and must stay unchanged for
		/// compatibility.
		/// </summary>
		[JsonProperty("ITRT")]
		[FieldToken("Field_TemplateIngredient")]
		[DatabaseField()]
		[ProtectedField()]
		public int? IngredientTemplateCrossReferenceTableId
		{
			get
			{
				return sby;
			}
			set
			{
				if (sby == value)
				{
					return;
				}
				sby = value;
				this.NotifyOfPropertyChange("IngredientTemplateCrossReferenceTable");
				this.NotifyOfPropertyChange("IngredientTemplateCrossReferenceTableId");
			}
		}

		[JsonIgnore]
		public ListCrossReferenceTable IngredientTemplateCrossReferenceTable
		{
			get
			{
				return GetListObject<ListCrossReferenceTable>(IngredientTemplateCrossReferenceTableId, true);				
			}
		}		
		
		[JsonProperty("RelTxtLib")]
		[FieldToken("Field_Library")]
		[DatabaseField()]
		[ProtectedField()]
		public int? LibraryCrossReferenceTableId
		{
			get
			{
				return sbz;
			}
			set
			{
				if (sbz == value)
				{
					return;
				}
				sbz = value;
				this.NotifyOfPropertyChange("LibraryCrossReferenceTable");
				this.NotifyOfPropertyChange("LibraryCrossReferenceTableId");
			}
		}

		[JsonIgnore]
		public ListCrossReferenceTable LibraryCrossReferenceTable
		{
			get
			{
				return GetListObject<ListCrossReferenceTable>(LibraryCrossReferenceTableId, true);				
			}
		}		

		[JsonProperty("RelEq")]
		[FieldToken("Field_Equation")]
		[DatabaseField()]
		[ProtectedField()]
		public int? EquationCrossReferenceTableId
		{
			get
			{
				return sca;
			}
			set
			{
				if (sca == value)
				{
					return;
				}
				sca = value;
				this.NotifyOfPropertyChange("EquationCrossReferenceTable");
				this.NotifyOfPropertyChange("EquationCrossReferenceTableId");
			}
		}

		[JsonIgnore]
		public ListCrossReferenceTable EquationCrossReferenceTable
		{
			get
			{
				return GetListObject<ListCrossReferenceTable>(EquationCrossReferenceTableId, true);				
			}
		}		

		[JsonProperty("RelUnit")]
		[FieldToken("Field_Unit")]
		[DatabaseField()]
		[ProtectedField()]
		public int? UnitCrossReferenceTableId
		{
			get
			{
				return scb;
			}
			set
			{
				if (scb == value)
				{
					return;
				}
				scb = value;
				this.NotifyOfPropertyChange("UnitCrossReferenceTable");
				this.NotifyOfPropertyChange("UnitCrossReferenceTableId");
			}
		}

		[JsonIgnore]
		public ListCrossReferenceTable UnitCrossReferenceTable
		{
			get
			{
				return GetListObject<ListCrossReferenceTable>(UnitCrossReferenceTableId, true);				
			}
		}

		[JsonProperty("RelCoeff")]
		[FieldToken("Field_Coefficient")]
		[DatabaseField()]
		[ProtectedField()]
		public int? CoefficientCrossReferenceTableId
		{
			get
			{
				return scc;
			}
			set
			{
				if (scc == value)
				{
					return;
				}
				scc = value;
				this.NotifyOfPropertyChange("CoefficientCrossReferenceTable");
				this.NotifyOfPropertyChange("CoefficientCrossReferenceTableId");
			}
		}

		[JsonIgnore]
		public ListCrossReferenceTable CoefficientCrossReferenceTable
		{
			get
			{
				return GetListObject<ListCrossReferenceTable>(CoefficientCrossReferenceTableId, true);				
			}
		}

		[JsonProperty("RelCoeffSet")]
		[FieldToken("Field_CoefficientSet")]
		[DatabaseField()]
		[ProtectedField()]
		public int? CoefficientSetCrossReferenceTableId
		{
			get
			{
				return scd;
			}
			set
			{
				if (scd == value)
				{
					return;
				}
				scd = value;
				this.NotifyOfPropertyChange("CoefficientSetCrossReferenceTable");
				this.NotifyOfPropertyChange("CoefficientSetCrossReferenceTableId");
			}
		}

		[JsonIgnore]
		public ListCrossReferenceTable CoefficientSetCrossReferenceTable
		{
			get
			{
				return GetListObject<ListCrossReferenceTable>(CoefficientSetCrossReferenceTableId, true);				
			}
		}

		[JsonProperty("RelLT")]
		[FieldToken("Field_LookupTable")]
		[DatabaseField()]
		[ProtectedField()]
		public int? LookupTableCrossReferenceTableId
		{
			get
			{
				return sce;
			}
			set
			{
				if (sce == value)
				{
					return;
				}
				sce = value;
				this.NotifyOfPropertyChange("LookupTableCrossReferenceTable");
				this.NotifyOfPropertyChange("LookupTableCrossReferenceTableId");
			}
		}

		[JsonIgnore]
		public ListCrossReferenceTable LookupTableCrossReferenceTable
		{
			get
			{
				return GetListObject<ListCrossReferenceTable>(LookupTableCrossReferenceTableId, true);				
			}
		}
		
		[JsonProperty("RelUS")]
		[FieldToken("Field_UnitSystem")]
		[DatabaseField()]
		[ProtectedField()]
		public int? UnitSystemCrossReferenceTableId
		{
			get
			{
				return scf;
			}
			set
			{
				if (scf == value)
				{
					return;
				}
				scf = value;
				this.NotifyOfPropertyChange("UnitSystemCrossReferenceTable");
				this.NotifyOfPropertyChange("UnitSystemCrossReferenceTableId");
			}
		}

		[JsonIgnore]
		public ListCrossReferenceTable UnitSystemCrossReferenceTable
		{
			get
			{
				return GetListObject<ListCrossReferenceTable>(UnitSystemCrossReferenceTableId, true);				
			}
		}

		[JsonProperty("RelSam")]
		[FieldToken("Field_Sample")]
		[DatabaseField()]
		[ProtectedField()]
		public int? SampleCrossReferenceTableId
		{
			get
			{
				return scg;
			}
			set
			{
				if (scg == value)
				{
					return;
				}
				scg = value;
				this.NotifyOfPropertyChange("SampleCrossReferenceTable");
				this.NotifyOfPropertyChange("SampleCrossReferenceTableId");
			}
		}

		[JsonIgnore]
		public ListCrossReferenceTable SampleCrossReferenceTable
		{
			get
			{
				return GetListObject<ListCrossReferenceTable>(SampleCrossReferenceTableId, true);				
			}
		}
		
		[JsonProperty("RelLab")]
		[FieldToken("Field_Lab")]
		[DatabaseField()]
		[ProtectedField()]
		public int? LabCrossReferenceTableId
		{
			get
			{
				return sch;
			}
			set
			{
				if (sch == value)
				{
					return;
				}
				sch = value;
				this.NotifyOfPropertyChange("LabCrossReferenceTable");
				this.NotifyOfPropertyChange("LabCrossReferenceTableId");
			}
		}

		[JsonIgnore]
		public ListCrossReferenceTable LabCrossReferenceTable
		{
			get
			{
				return GetListObject<ListCrossReferenceTable>(LabCrossReferenceTableId, true);				
			}
		}
		
		[JsonProperty("RelStat")]
		[FieldToken("Field_Status")]
		[DatabaseField()]
		[ProtectedField()]
		public int? StatusCrossReferenceTableId
		{
			get
			{
				return sci;
			}
			set
			{
				if (sci == value)
				{
					return;
				}
				sci = value;
				this.NotifyOfPropertyChange("StatusCrossReferenceTable");
				this.NotifyOfPropertyChange("StatusCrossReferenceTableId");
			}
		}

		[JsonIgnore]
		public ListCrossReferenceTable StatusCrossReferenceTable
		{
			get
			{
				return GetListObject<ListCrossReferenceTable>(StatusCrossReferenceTableId, true);				
			}
		}
		
		/// <summary>
		/// The property is named LotPackaging while its key and field token say Packaging; the
		/// serialized and token names are what stored data and protection rules match on.
		/// </summary>
		[JsonProperty("RelPack")]
		[FieldToken("Field_Packaging")]
		[DatabaseField()]
		[ProtectedField()]
		public int? LotPackagingCrossReferenceTableId
		{
			get
			{
				return scj;
			}
			set
			{
				if (scj == value)
				{
					return;
				}
				scj = value;
				this.NotifyOfPropertyChange("LotPackagingCrossReferenceTable");
				this.NotifyOfPropertyChange("LotPackagingCrossReferenceTableId");
			}
		}

		[JsonIgnore]
		public ListCrossReferenceTable LotPackagingCrossReferenceTable
		{
			get
			{
				return GetListObject<ListCrossReferenceTable>(LotPackagingCrossReferenceTableId, true);				
			}
		}

		[JsonProperty("RelProLi")]
		[FieldToken("Field_ProductionLine")]
		[DatabaseField()]
		[ProtectedField()]
		public int? ProductionLineCrossReferenceTableId
		{
			get
			{
				return sck;
			}
			set
			{
				if (sck == value)
				{
					return;
				}
				sck = value;
				this.NotifyOfPropertyChange("ProductionLineCrossReferenceTable");
				this.NotifyOfPropertyChange("ProductionLineCrossReferenceTableId");
			}
		}

		[JsonIgnore]
		public ListCrossReferenceTable ProductionLineCrossReferenceTable
		{
			get
			{
				return GetListObject<ListCrossReferenceTable>(ProductionLineCrossReferenceTableId, true);				
			}
		}			
		
		[JsonProperty("RelFL")]
		[FieldToken("Field_ForecastList")]
		[DatabaseField()]
		[ProtectedField()]
		public int? ForecastListCrossReferenceTableId
		{
			get
			{
				return scl;
			}
			set
			{
				if (scl == value)
				{
					return;
				}
				scl = value;
				this.NotifyOfPropertyChange("ForecastListCrossReferenceTable");
				this.NotifyOfPropertyChange("ForecastListCrossReferenceTableId");
			}
		}

		[JsonIgnore]
		public ListCrossReferenceTable ForecastListCrossReferenceTable
		{
			get
			{
				return GetListObject<ListCrossReferenceTable>(ForecastListCrossReferenceTableId, true);				
			}
		}

		[JsonProperty("RelSL")]
		[FieldToken("Field_StockList")]
		[DatabaseField()]
		[ProtectedField()]
		public int? StockListCrossReferenceTableId
		{
			get
			{
				return scm;
			}
			set
			{
				if (scm == value)
				{
					return;
				}
				scm = value;
				this.NotifyOfPropertyChange("StockListCrossReferenceTable");
				this.NotifyOfPropertyChange("StockListCrossReferenceTableId");
			}
		}

		[JsonIgnore]
		public ListCrossReferenceTable StockListCrossReferenceTable
		{
			get
			{
				return GetListObject<ListCrossReferenceTable>(StockListCrossReferenceTableId, true);				
			}
		}	
			
		/// <summary>
		/// The short key RelD is easy to mistake for others; keys must stay unique across the class
		/// or deserialization will mix up two links.
		/// </summary>
		[JsonProperty("RelD")]
		[FieldToken("Field_Dimension")]
		[DatabaseField()]
		[ProtectedField()]
		public int? DimensionCrossReferenceTableId
		{
			get
			{
				return scn;
			}
			set
			{
				if (scn == value)
				{
					return;
				}
				scn = value;
				this.NotifyOfPropertyChange("DimensionCrossReferenceTable");
				this.NotifyOfPropertyChange("DimensionCrossReferenceTableId");
			}
		}

		[JsonIgnore]
		public ListCrossReferenceTable DimensionCrossReferenceTable
		{
			get
			{
				return GetListObject<ListCrossReferenceTable>(DimensionCrossReferenceTableId, true);				
			}
		}	

		[JsonProperty("RelRecTemp")]
		[FieldToken("Field_RecipeTemplate")]
		[DatabaseField()]
		[ProtectedField()]
		public int? RecipeTemplateCrossReferenceTableId
		{
			get
			{
				return sco;
			}
			set
			{
				if (sco == value)
				{
					return;
				}
				sco = value;
				this.NotifyOfPropertyChange("RecipeTemplateCrossReferenceTable");
				this.NotifyOfPropertyChange("RecipeTemplateCrossReferenceTableId");
			}
		}

		[JsonIgnore]
		public ListCrossReferenceTable RecipeTemplateCrossReferenceTable
		{
			get
			{
				return GetListObject<ListCrossReferenceTable>(RecipeTemplateCrossReferenceTableId, true);				
			}
		}

		[JsonProperty("RelRatTemp")]
		[FieldToken("Field_RationTemplate")]
		[DatabaseField()]
		[ProtectedField()]
		public int? RationTemplateCrossReferenceTableId
		{
			get
			{
				return scp;
			}
			set
			{
				if (scp == value)
				{
					return;
				}
				scp = value;
				this.NotifyOfPropertyChange("RationTemplateCrossReferenceTable");
				this.NotifyOfPropertyChange("RationTemplateCrossReferenceTableId");
			}
		}

		[JsonIgnore]
		public ListCrossReferenceTable RationTemplateCrossReferenceTable
		{
			get
			{
				return GetListObject<ListCrossReferenceTable>(RationTemplateCrossReferenceTableId, true);				
			}
		}

		/// <summary>
		/// When adding a new master data kind, copy this block whole: the key, the token, both
		/// attributes, the equality guard and both notifications, or the new link will not persist,
		/// be protected or refresh its resolved table.
		/// </summary>
		[JsonProperty("RelRecProjTemp")]
		[FieldToken("Field_RecipeProjectTemplate")]
		[DatabaseField()]
		[ProtectedField()]
		public int? RecipeProjectTemplateCrossReferenceTableId
		{
			get
			{
				return scq;
			}
			set
			{
				if (scq == value)
				{
					return;
				}
				scq = value;
				this.NotifyOfPropertyChange("RecipeProjectTemplateCrossReferenceTable");
				this.NotifyOfPropertyChange("RecipeProjectTemplateCrossReferenceTableId");
			}
		}

		[JsonIgnore]
		public ListCrossReferenceTable RecipeProjectTemplateCrossReferenceTable
		{
			get
			{
				return GetListObject<ListCrossReferenceTable>(RecipeProjectTemplateCrossReferenceTableId, true);				
			}
		}
	}
}
