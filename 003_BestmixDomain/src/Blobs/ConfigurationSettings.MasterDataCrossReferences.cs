/*
 * Holds the ids of the cross-reference tables these configuration settings use for each kind of
 * master data, plus a parameter cross-reference built from a type name, an expression id and a
 * table id. Each value is kept in a backing field, serialized to JSON under a short key and marked
 * as a database field, and most ids also carry a field token and a protected-field marker. A
 * read-only companion property turns each id into a list object through GetListObject and is left
 * out of JSON, so only the id round-trips. Setters return early on an unchanged value; otherwise
 * they store it and raise change notifications for the dependent object property and then for the
 * id, so bindings on either refresh.
 */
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
		/// Id of the cross-reference table for declaration ingredients; null means no table is
		/// chosen. The JSON key RelDeclIngr is what stored settings are matched on, so renaming it
		/// would leave existing JSON with that key unread into this property.
		/// </summary>
		[JsonProperty("RelDeclIngr")]
		[FieldToken("Field_DeclarationIngredient")]
		[DatabaseField()]
		[ProtectedField()]
		public int? DeclarationIngredientCrossReferenceTableId
		{
			get
			{
				return _declarationIngredientCrossReferenceTableId;
			}
			set
			{
				// Lifted int? equality applies: null equals null and 3 equals 3, so setting the
				// same id again returns before any event. Replacing 3 with null, or null with 3,
				// counts as a change.
				if (_declarationIngredientCrossReferenceTableId == value)
				{
					return;
				}
				_declarationIngredientCrossReferenceTableId = value;
				// The object property below is derived from this id, so it is announced too;
				// without it, a binding on the resolved table would keep showing the old one after
				// the id changes.
				this.NotifyOfPropertyChange("DeclarationIngredientCrossReferenceTable");
				this.NotifyOfPropertyChange("DeclarationIngredientCrossReferenceTableId");
			}
		}

		[JsonIgnore]
		public ListCrossReferenceTable DeclarationIngredientCrossReferenceTable
		{
			get
			{
				// Looks the table up through GetListObject on every read, passing the id as it
				// stands, including null; the getter itself stores nothing, so the result follows
				// the current id.
				return GetListObject<ListCrossReferenceTable>(DeclarationIngredientCrossReferenceTableId, true);				
			}
		}
		
		/// <summary>
		/// Same id-plus-object pattern as above, for origins, stored under RelOrigin.
		/// </summary>
		[JsonProperty("RelOrigin")]
		[FieldToken("Field_Origin")]
		[DatabaseField()]
		[ProtectedField()]
		public int? OriginCrossReferenceTableId
		{
			get
			{
				return _originCrossReferenceTableId;
			}
			set
			{
				if (_originCrossReferenceTableId == value)
				{
					return;
				}
				_originCrossReferenceTableId = value;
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

		/// <summary>
		/// Report definition table id, stored under RelRD; its setter and companion getter follow
		/// the shared pattern.
		/// </summary>
		[JsonProperty("RelRD")]
		[FieldToken("Field_ReportDefinition")]
		[DatabaseField()]
		[ProtectedField()]
		public int? ReportDefinitionCrossReferenceTableId
		{
			get
			{
				return _reportDefinitionCrossReferenceTableId;
			}
			set
			{
				if (_reportDefinitionCrossReferenceTableId == value)
				{
					return;
				}
				_reportDefinitionCrossReferenceTableId = value;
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
				
		/// <summary>
		/// Parameter cross-reference type kept as a string, which EnumNameField ties by name to
		/// BestmixCrossReferenceType. Unlike the table ids it has no field token and no
		/// protected-field marker.
		/// </summary>
		[JsonProperty("ParCRTN")]
		[DatabaseField()]
		[EnumNameField("BestmixCrossReferenceType")]
		public string ParameterCrossReferenceTypeName
		{
			get
			{
				return _parameterCrossReferenceTypeName;
			}
			set
			{
				// Ordinal comparison is case-sensitive, so changing "Abc" to "ABC" counts as a
				// change and raises events, while null replaced by null returns early.
				if (string.Equals(_parameterCrossReferenceTypeName, value, StringComparison.Ordinal))
				{
					return;
				}
				_parameterCrossReferenceTypeName = value;
				// ParameterCrossReferenceId depends on this name, so it is refreshed here; the
				// expression id and table id setters raise the same name.
				this.NotifyOfPropertyChange("ParameterCrossReferenceId");
				this.NotifyOfPropertyChange("ParameterCrossReferenceTypeName");
			}
		}

		/// <summary>
		/// Expression id for the parameter cross-reference. Like the type name it has no field
		/// token or protected-field marker, and it resolves to an expression rather than to a
		/// cross-reference table.
		/// </summary>
		[JsonProperty("ParExp")]
		[DatabaseField()]
		public int? ParameterExpressionId
		{
			get
			{
				return _parameterExpressionId;
			}
			set
			{
				if (_parameterExpressionId == value)
				{
					return;
				}
				_parameterExpressionId = value;
				// One change here affects three names: the combined parameter cross-reference id,
				// the resolved expression and this id. All three are raised so that no binding is
				// left stale.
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
				// Uses the same GetListObject lookup as the table properties, but typed as
				// ListExpression.
				return GetListObject<ListExpression>(ParameterExpressionId, true);				
			}
		}

		/// <summary>
		/// Table id for parameters, stored under RelPara; it feeds ParameterCrossReferenceId
		/// together with the type name and expression id.
		/// </summary>
		[JsonProperty("RelPara")]
		[FieldToken("Field_Parameter")]
		[DatabaseField()]
		[ProtectedField()]
		public int? ParameterCrossReferenceTableId
		{
			get
			{
				return _parameterCrossReferenceTableId;
			}
			set
			{
				if (_parameterCrossReferenceTableId == value)
				{
					return;
				}
				_parameterCrossReferenceTableId = value;
				// Raised first because the combined parameter id depends on this table id as well
				// as on its two other inputs.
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
		/// Data language table id. Its JSON key DLRT does not use the Rel prefix most keys here
		/// share, so code or files that read the JSON must use DLRT.
		/// </summary>
		[JsonProperty("DLRT")]
		[FieldToken("Field_Language")]
		[DatabaseField()]
		[ProtectedField()]
		public int? DataLanguageCrossReferenceTableId
		{
			get
			{
				return _dataLanguageCrossReferenceTableId;
			}
			set
			{
				if (_dataLanguageCrossReferenceTableId == value)
				{
					return;
				}
				_dataLanguageCrossReferenceTableId = value;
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
		/// Ingredient template table id, stored under the key ITRT, which also lacks the Rel
		/// prefix.
		/// </summary>
		[JsonProperty("ITRT")]
		[FieldToken("Field_TemplateIngredient")]
		[DatabaseField()]
		[ProtectedField()]
		public int? IngredientTemplateCrossReferenceTableId
		{
			get
			{
				return _ingredientTemplateCrossReferenceTableId;
			}
			set
			{
				if (_ingredientTemplateCrossReferenceTableId == value)
				{
					return;
				}
				_ingredientTemplateCrossReferenceTableId = value;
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
		
		/// <summary>
		/// Library table id, stored under RelTxtLib with the field token Field_Library.
		/// </summary>
		[JsonProperty("RelTxtLib")]
		[FieldToken("Field_Library")]
		[DatabaseField()]
		[ProtectedField()]
		public int? LibraryCrossReferenceTableId
		{
			get
			{
				return _libraryCrossReferenceTableId;
			}
			set
			{
				if (_libraryCrossReferenceTableId == value)
				{
					return;
				}
				_libraryCrossReferenceTableId = value;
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

		/// <summary>
		/// Equation table id under RelEq; as elsewhere, assigning an equal value raises nothing.
		/// </summary>
		[JsonProperty("RelEq")]
		[FieldToken("Field_Equation")]
		[DatabaseField()]
		[ProtectedField()]
		public int? EquationCrossReferenceTableId
		{
			get
			{
				return _equationCrossReferenceTableId;
			}
			set
			{
				if (_equationCrossReferenceTableId == value)
				{
					return;
				}
				_equationCrossReferenceTableId = value;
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

		/// <summary>
		/// Unit table id under RelUnit, distinct from the unit system id further down.
		/// </summary>
		[JsonProperty("RelUnit")]
		[FieldToken("Field_Unit")]
		[DatabaseField()]
		[ProtectedField()]
		public int? UnitCrossReferenceTableId
		{
			get
			{
				return _unitCrossReferenceTableId;
			}
			set
			{
				if (_unitCrossReferenceTableId == value)
				{
					return;
				}
				_unitCrossReferenceTableId = value;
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

		/// <summary>
		/// Coefficient table id under RelCoeff, kept separate from the coefficient set id that
		/// follows.
		/// </summary>
		[JsonProperty("RelCoeff")]
		[FieldToken("Field_Coefficient")]
		[DatabaseField()]
		[ProtectedField()]
		public int? CoefficientCrossReferenceTableId
		{
			get
			{
				return _coefficientCrossReferenceTableId;
			}
			set
			{
				if (_coefficientCrossReferenceTableId == value)
				{
					return;
				}
				_coefficientCrossReferenceTableId = value;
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

		/// <summary>
		/// Coefficient set table id under RelCoeffSet, with its own backing field and
		/// notifications.
		/// </summary>
		[JsonProperty("RelCoeffSet")]
		[FieldToken("Field_CoefficientSet")]
		[DatabaseField()]
		[ProtectedField()]
		public int? CoefficientSetCrossReferenceTableId
		{
			get
			{
				return _coefficientSetCrossReferenceTableId;
			}
			set
			{
				if (_coefficientSetCrossReferenceTableId == value)
				{
					return;
				}
				_coefficientSetCrossReferenceTableId = value;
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

		/// <summary>
		/// Lookup table cross-reference id under RelLT.
		/// </summary>
		[JsonProperty("RelLT")]
		[FieldToken("Field_LookupTable")]
		[DatabaseField()]
		[ProtectedField()]
		public int? LookupTableCrossReferenceTableId
		{
			get
			{
				return _lookupTableCrossReferenceTableId;
			}
			set
			{
				if (_lookupTableCrossReferenceTableId == value)
				{
					return;
				}
				_lookupTableCrossReferenceTableId = value;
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
		
		/// <summary>
		/// Unit system table id under RelUS.
		/// </summary>
		[JsonProperty("RelUS")]
		[FieldToken("Field_UnitSystem")]
		[DatabaseField()]
		[ProtectedField()]
		public int? UnitSystemCrossReferenceTableId
		{
			get
			{
				return _unitSystemCrossReferenceTableId;
			}
			set
			{
				if (_unitSystemCrossReferenceTableId == value)
				{
					return;
				}
				_unitSystemCrossReferenceTableId = value;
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

		/// <summary>
		/// Sample table id under RelSam.
		/// </summary>
		[JsonProperty("RelSam")]
		[FieldToken("Field_Sample")]
		[DatabaseField()]
		[ProtectedField()]
		public int? SampleCrossReferenceTableId
		{
			get
			{
				return _sampleCrossReferenceTableId;
			}
			set
			{
				if (_sampleCrossReferenceTableId == value)
				{
					return;
				}
				_sampleCrossReferenceTableId = value;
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
		
		/// <summary>
		/// Lab table id under RelLab.
		/// </summary>
		[JsonProperty("RelLab")]
		[FieldToken("Field_Lab")]
		[DatabaseField()]
		[ProtectedField()]
		public int? LabCrossReferenceTableId
		{
			get
			{
				return _labCrossReferenceTableId;
			}
			set
			{
				if (_labCrossReferenceTableId == value)
				{
					return;
				}
				_labCrossReferenceTableId = value;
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
		
		/// <summary>
		/// Status table id under RelStat.
		/// </summary>
		[JsonProperty("RelStat")]
		[FieldToken("Field_Status")]
		[DatabaseField()]
		[ProtectedField()]
		public int? StatusCrossReferenceTableId
		{
			get
			{
				return _statusCrossReferenceTableId;
			}
			set
			{
				if (_statusCrossReferenceTableId == value)
				{
					return;
				}
				_statusCrossReferenceTableId = value;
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
		/// Lot packaging table id. Its JSON key RelPack and token Field_Packaging drop the Lot part
		/// of the property name, so searches by property name will not find them.
		/// </summary>
		[JsonProperty("RelPack")]
		[FieldToken("Field_Packaging")]
		[DatabaseField()]
		[ProtectedField()]
		public int? LotPackagingCrossReferenceTableId
		{
			get
			{
				return _lotPackagingCrossReferenceTableId;
			}
			set
			{
				if (_lotPackagingCrossReferenceTableId == value)
				{
					return;
				}
				_lotPackagingCrossReferenceTableId = value;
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

		/// <summary>
		/// Production line table id under RelProLi.
		/// </summary>
		[JsonProperty("RelProLi")]
		[FieldToken("Field_ProductionLine")]
		[DatabaseField()]
		[ProtectedField()]
		public int? ProductionLineCrossReferenceTableId
		{
			get
			{
				return _productionLineCrossReferenceTableId;
			}
			set
			{
				if (_productionLineCrossReferenceTableId == value)
				{
					return;
				}
				_productionLineCrossReferenceTableId = value;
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
		
		/// <summary>
		/// Forecast list table id under RelFL.
		/// </summary>
		[JsonProperty("RelFL")]
		[FieldToken("Field_ForecastList")]
		[DatabaseField()]
		[ProtectedField()]
		public int? ForecastListCrossReferenceTableId
		{
			get
			{
				return _forecastListCrossReferenceTableId;
			}
			set
			{
				if (_forecastListCrossReferenceTableId == value)
				{
					return;
				}
				_forecastListCrossReferenceTableId = value;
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

		/// <summary>
		/// Stock list table id under RelSL.
		/// </summary>
		[JsonProperty("RelSL")]
		[FieldToken("Field_StockList")]
		[DatabaseField()]
		[ProtectedField()]
		public int? StockListCrossReferenceTableId
		{
			get
			{
				return _stockListCrossReferenceTableId;
			}
			set
			{
				if (_stockListCrossReferenceTableId == value)
				{
					return;
				}
				_stockListCrossReferenceTableId = value;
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
		/// Dimension table id under RelD.
		/// </summary>
		[JsonProperty("RelD")]
		[FieldToken("Field_Dimension")]
		[DatabaseField()]
		[ProtectedField()]
		public int? DimensionCrossReferenceTableId
		{
			get
			{
				return _dimensionCrossReferenceTableId;
			}
			set
			{
				if (_dimensionCrossReferenceTableId == value)
				{
					return;
				}
				_dimensionCrossReferenceTableId = value;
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

		/// <summary>
		/// Recipe template table id under RelRecTemp; the recipe project template id further down
		/// is a separate setting.
		/// </summary>
		[JsonProperty("RelRecTemp")]
		[FieldToken("Field_RecipeTemplate")]
		[DatabaseField()]
		[ProtectedField()]
		public int? RecipeTemplateCrossReferenceTableId
		{
			get
			{
				return _recipeTemplateCrossReferenceTableId;
			}
			set
			{
				if (_recipeTemplateCrossReferenceTableId == value)
				{
					return;
				}
				_recipeTemplateCrossReferenceTableId = value;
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

		/// <summary>
		/// Ration template table id under RelRatTemp.
		/// </summary>
		[JsonProperty("RelRatTemp")]
		[FieldToken("Field_RationTemplate")]
		[DatabaseField()]
		[ProtectedField()]
		public int? RationTemplateCrossReferenceTableId
		{
			get
			{
				return _rationTemplateCrossReferenceTableId;
			}
			set
			{
				if (_rationTemplateCrossReferenceTableId == value)
				{
					return;
				}
				_rationTemplateCrossReferenceTableId = value;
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
		/// Recipe project template table id under RelRecProjTemp, the last pair following the
		/// shared pattern.
		/// </summary>
		[JsonProperty("RelRecProjTemp")]
		[FieldToken("Field_RecipeProjectTemplate")]
		[DatabaseField()]
		[ProtectedField()]
		public int? RecipeProjectTemplateCrossReferenceTableId
		{
			get
			{
				return _recipeProjectTemplateCrossReferenceTableId;
			}
			set
			{
				if (_recipeProjectTemplateCrossReferenceTableId == value)
				{
					return;
				}
				_recipeProjectTemplateCrossReferenceTableId = value;
				this.NotifyOfPropertyChange("RecipeProjectTemplateCrossReferenceTable");
				this.NotifyOfPropertyChange("RecipeProjectTemplateCrossReferenceTableId");
			}
		}

		[JsonIgnore]
		public ListCrossReferenceTable RecipeProjectTemplateCrossReferenceTable
		{
			get
			{
				// Like every other companion getter here, it is left out of JSON, so reloading
				// settings restores only the id and this table is looked up again on read.
				return GetListObject<ListCrossReferenceTable>(RecipeProjectTemplateCrossReferenceTableId, true);				
			}
		}
	}
}
