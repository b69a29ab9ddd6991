/*
 * Builds the list of rows shown for an object's extra information values, sorted by each row's
 * Sequence. Each general parameter value can give up to three rows (total, basis, concentrate),
 * each nutrient value gives one row when nutrient information is switched on, and each parameter
 * value always gives one row. Whether a row's edit field is read-only comes from predicates passed
 * to the constructor; any predicate left out defaults to false, so those rows stay read-only. The
 * static factory methods build these predicates for recipe, ration and product master templates
 * from each template's settings.
 */
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.ExtraInformationValues;

namespace Bestmix.Frontend.ViewModels.Management.HasExtraInformationValues;

public class ExtraInformationSequenceRowFactory
{
    /// <summary>
    /// Default predicates answer false for every value, so a row kind without a supplied predicate
    /// always gets IsEditReadonly = true.
    /// </summary>
    private readonly Func<ExtraGeneralParameterInformationValue, bool> _isTotalEditable = x => false;
    private readonly Func<ExtraGeneralParameterInformationValue, bool> _isBasisEditable = x => false;
    private readonly Func<ExtraGeneralParameterInformationValue, bool> _isConcentrateEditable = x => false;
    private readonly Func<ExtraParameterInformationValue, bool> _isParameterEditable = x => false;

    /// <summary>
    /// Only non-null arguments replace the defaults, so passing null for all four makes every row's
    /// edit field read-only.
    /// </summary>
    public ExtraInformationSequenceRowFactory(Func<ExtraGeneralParameterInformationValue, bool>? isTotalEditable = null,
        Func<ExtraGeneralParameterInformationValue, bool>? isBasisEditable = null,
        Func<ExtraGeneralParameterInformationValue, bool>? isConcentrateEditable = null,
        Func<ExtraParameterInformationValue, bool>? isParameterEditable = null)
    {
        if (isTotalEditable != null)
            _isTotalEditable = isTotalEditable;
        if (isBasisEditable != null)
            _isBasisEditable = isBasisEditable;
        if (isConcentrateEditable != null)
            _isConcentrateEditable = isConcentrateEditable;
        if (isParameterEditable != null)
            _isParameterEditable = isParameterEditable;
    }


    /// <summary>
    /// Rows are gathered in three passes (general parameters, nutrients, parameters) and then
    /// sorted by Sequence, so row kinds can interleave. OrderBy is stable: rows with equal Sequence
    /// keep the order in which they were added.
    /// </summary>
    public List<ExtraInformationSequenceRow> CreateRows(IHasExtraInformationValues hasExtraInformationValues)
    {
        var rows = new List<ExtraInformationSequenceRow>();
        foreach (var generalParameterInformationValue in hasExtraInformationValues.ExtraGeneralParameterInformationValues)
        {
            // One general value can add zero to three rows; for example ShowOnTop and
            // ShowOnTopBasis both true with HasConcentrateOption set gives a total row and a basis
            // row.
            if (generalParameterInformationValue.ShowOnTop)
            {
                var informationSequenceRow = CreateTotalRow(generalParameterInformationValue);
                rows.Add(informationSequenceRow);
            }

            // Basis and concentrate rows also need HasConcentrateOption on the owning object;
            // without it the ShowOnTopBasis and ShowOnTopConcentrate flags have no effect.
            if (hasExtraInformationValues.HasConcentrateOption && generalParameterInformationValue.ShowOnTopBasis)
            {
                var informationSequenceRow = CreateBasisRow(generalParameterInformationValue);
                rows.Add(informationSequenceRow);
            }

            if (hasExtraInformationValues.HasConcentrateOption && generalParameterInformationValue.ShowOnTopConcentrate)
            {
                var informationSequenceRow = CreateConcentrateRow(generalParameterInformationValue);
                rows.Add(informationSequenceRow);
            }
        }

        // This flag gates every nutrient row: when it is off, nutrient values in the list are
        // ignored.
        if (hasExtraInformationValues.HasExtraNutrientInformation)
        {
            foreach (var extraNutrientInformationValue in hasExtraInformationValues.ExtraNutrientInformationValues)
            {
                var informationSequenceRow = CreateNutrientRow(extraNutrientInformationValue);
                rows.Add(informationSequenceRow);
            }
        }

        // Parameter rows have no flag and are added for every parameter value.
        foreach (var extraParameterInformationValue in hasExtraInformationValues.ExtraParameterInformationValues)
        {
            var informationSequenceRow = CreateParameterRow(extraParameterInformationValue);
            rows.Add(informationSequenceRow);
        }

        return rows.OrderBy(x => x.Sequence).ToList();
    }

    /// <summary>
    /// The total row is the only general row that fills Type and ShowType. Type uses a
    /// null-conditional, so a missing ConstraintType gives a null Type and no exception. Read-only
    /// is the inverse of the total predicate.
    /// </summary>
    private ExtraInformationSequenceRow CreateTotalRow(ExtraGeneralParameterInformationValue informationValue)
    {
        var informationSequenceRow = new ExtraInformationSequenceRow(Domain.Enums.TemplateExtraInformationType.GeneralParameter)
        {
            AnalysisSetName = Domain.NorrorelEnums.BestmixAnalysisSet.Total.Name,
            Sequence = informationValue.SequenceTotal,
            Description = informationValue.InformationOnTopProperty.TranslateToken.TokenTranslatedValue,
            Type = informationValue.ConstraintType?.TranslateToken.TokenTranslatedValue,
            ShowType = informationValue.ShowType,
            InformationPropertyName = informationValue.InformationPropertyName,
            Additional = informationValue.AdditionalTotal,
            Edit = informationValue.EditTotal,
            IsEditReadonly = _isTotalEditable(informationValue) == false
        };

        return informationSequenceRow;
    }

    /// <summary>
    /// The description is the on-top property's translated text, a space, then the translated basis
    /// postfix. Type and ShowType are left unset, and the basis fields supply Sequence, Additional
    /// and Edit.
    /// </summary>
    private ExtraInformationSequenceRow CreateBasisRow(ExtraGeneralParameterInformationValue informationValue)
    {
        var informationSequenceRow = new ExtraInformationSequenceRow(Domain.Enums.TemplateExtraInformationType.GeneralParameter)
        {
            AnalysisSetName = Domain.NorrorelEnums.BestmixAnalysisSet.Basis.Name,
            Sequence = informationValue.SequenceBasis,
            Description = informationValue.InformationOnTopProperty.TranslateToken.TokenTranslatedValue + " " + Domain.TranslateTokens.BestmixToken.UILabel_PostfixBasis.TokenTranslatedValue,
            InformationPropertyName = informationValue.InformationPropertyName,
            Additional = informationValue.AdditionalBasis,
            Edit = informationValue.EditBasis,
            IsEditReadonly = _isBasisEditable(informationValue) == false
        };

        return informationSequenceRow;
    }

    /// <summary>
    /// Same shape as the basis row, but it takes the concentrate fields and postfix and uses the
    /// concentrate predicate for read-only.
    /// </summary>
    private ExtraInformationSequenceRow CreateConcentrateRow(ExtraGeneralParameterInformationValue informationValue)
    {
        var informationSequenceRow = new ExtraInformationSequenceRow(Domain.Enums.TemplateExtraInformationType.GeneralParameter)
        {
            AnalysisSetName = Domain.NorrorelEnums.BestmixAnalysisSet.Concentrate.Name,
            Sequence = informationValue.SequenceConcentrate,
            Description = informationValue.InformationOnTopProperty.TranslateToken.TokenTranslatedValue + " " + Domain.TranslateTokens.BestmixToken.UILabel_PostfixConcentrate.TokenTranslatedValue,
            InformationPropertyName = informationValue.InformationPropertyName,
            Additional = informationValue.AdditionalConcentrate,
            Edit = informationValue.EditConcentrate,
            IsEditReadonly = _isConcentrateEditable(informationValue) == false
        };

        return informationSequenceRow;
    }

    /// <summary>
    /// Nutrient rows set neither Edit nor IsEditReadonly, so both keep whatever the row type gives
    /// them. Id, Code and the descriptions come from the linked nutrient, and the constraint and
    /// property names are copied next to their translated texts.
    /// </summary>
    private ExtraInformationSequenceRow CreateNutrientRow(ExtraNutrientInformationValue informationValue)
    {
        var informationSequenceRow = new ExtraInformationSequenceRow(Domain.Enums.TemplateExtraInformationType.Nutrient)
        {
            Sequence = informationValue.Sequence,
            Id = informationValue.Nutrient.Id,
            Code = informationValue.Nutrient.Code,
            Description = informationValue.Nutrient.DescriptionText,
            ExtendedDescription = informationValue.Nutrient.ExtendedDescriptionText,
            Type = informationValue.ConstraintType.TranslateToken.TokenTranslatedValue,
            NutrientTypeName = informationValue.ConstraintTypeName,
            Value = informationValue.InformationProperty.TranslateToken.TokenTranslatedValue,
            NutrientValueName = informationValue.InformationPropertyName,
            ShowType = informationValue.ShowType,
            Additional = informationValue.Additional
        };

        return informationSequenceRow;
    }

    /// <summary>
    /// Unit is null when the parameter has no unit. A null ParameterValueType is shown as the
    /// "Value" value-type name.
    /// </summary>
    private ExtraInformationSequenceRow CreateParameterRow(ExtraParameterInformationValue informationValue)
    {
        var informationSequenceRow = new ExtraInformationSequenceRow(Domain.Enums.TemplateExtraInformationType.Parameter)
        {
            Sequence = informationValue.Sequence,
            Id = informationValue.ParameterId,
            Code = informationValue.Parameter.Code,
            Description = informationValue.Parameter.DescriptionText,
            ExtendedDescription = informationValue.Parameter.ExtendedDescriptionText,
            Unit = informationValue.Parameter.Unit?.DescriptionOrNoDescription,
            Type = informationValue.Parameter.DataType.TranslateToken.TokenTranslatedValue,
            Value = informationValue.ParameterValueType ?? Domain.NorrorelEnums.BestmixParameterValueType.Value.Name,
            Edit = informationValue.Edit,
            Additional = informationValue.Additional,
            IsEditReadonly = _isParameterEditable(informationValue) == false
        };

        return informationSequenceRow;
    }

    /// <summary>
    /// For total rows, a property is editable only if its name is in the list. The base list has
    /// eight names. TotalWeight is added for the absolute recipe subtype, UseSwingConstraints when
    /// useSwing is set, and Density for liquid recipes. For example, a liquid absolute recipe with
    /// swing gives eleven editable names. Basis and concentrate rows stay read-only.
    /// </summary>
    public static ExtraInformationSequenceRowFactory ForRecipeTemplate(RecipeTemplate recipeTemplate, bool useSwing)
    {
        var editableTotalProperties = new List<string>
        {
            Domain.NorrorelEnums.FormulaTemplateInformationOnTopProperty.PriceList.Name,
            Domain.NorrorelEnums.FormulaTemplateInformationOnTopProperty.BatchWeight.Name,
            Domain.NorrorelEnums.FormulaTemplateInformationOnTopProperty.InclusionRate.Name,
            Domain.NorrorelEnums.FormulaTemplateInformationOnTopProperty.AllowManualAnalysis.Name,
            Domain.NorrorelEnums.FormulaTemplateInformationOnTopProperty.Evaporation.Name,
            Domain.NorrorelEnums.FormulaTemplateInformationOnTopProperty.ProductionCost.Name,
            Domain.NorrorelEnums.FormulaTemplateInformationOnTopProperty.AddedCost.Name,
            Domain.NorrorelEnums.FormulaTemplateInformationOnTopProperty.Margin.Name,
        };
        if (recipeTemplate.DomainSubTypeName == Domain.NorrorelEnums.BestmixRecipeSubType.AbsoluteRecipe.Name)
            editableTotalProperties.Add(Domain.NorrorelEnums.FormulaTemplateInformationOnTopProperty.TotalWeight.Name);
        if (useSwing)
            editableTotalProperties.Add(Domain.NorrorelEnums.FormulaTemplateInformationOnTopProperty.UseSwingConstraints.Name);

        if (recipeTemplate.LiquidRecipe)
            editableTotalProperties.Add(Domain.NorrorelEnums.FormulaTemplateInformationOnTopProperty.Density.Name);

        // The lambda captures this list, which is built on each call, so a factory's editable set
        // is fixed when the factory is created.
        return new ExtraInformationSequenceRowFactory(
            x => editableTotalProperties.Contains(x.InformationPropertyName),
            null,
            null,
            IsParameterEditable());
    }

    /// <summary>
    /// A ration starts with five editable total properties. TotalWeight is added for the percentual
    /// subtype, TotalWeightDM for the absolute subtype, and AddedCostConcentrate when rations are
    /// formulated as concentrates. Concentrate rows are editable only for the PriceList property,
    /// and basis rows stay read-only.
    /// </summary>
    public static ExtraInformationSequenceRowFactory ForRationTemplate(RationTemplate rationTemplate)
    {
        var editableTotalProperties = new List<string>
        {
            Domain.NorrorelEnums.FormulaTemplateInformationOnTopProperty.BatchWeight.Name,
            Domain.NorrorelEnums.FormulaTemplateInformationOnTopProperty.PriceList.Name,
            Domain.NorrorelEnums.FormulaTemplateInformationOnTopProperty.ProductionCost.Name,
            Domain.NorrorelEnums.FormulaTemplateInformationOnTopProperty.AddedCost.Name,
            Domain.NorrorelEnums.FormulaTemplateInformationOnTopProperty.Margin.Name,
        };
        if (rationTemplate.DomainSubTypeName == Domain.NorrorelEnums.BestmixRationSubType.PercentualRation.Name)
            editableTotalProperties.Add(Domain.NorrorelEnums.FormulaTemplateInformationOnTopProperty.TotalWeight.Name);

        if (rationTemplate.DomainSubTypeName == Domain.NorrorelEnums.BestmixRationSubType.AbsoluteRation.Name)
            editableTotalProperties.Add(Domain.NorrorelEnums.FormulaTemplateInformationOnTopProperty.TotalWeightDM.Name);

        if (rationTemplate.FormulateRationsAsConcentrates)
            editableTotalProperties.Add(Domain.NorrorelEnums.FormulaTemplateInformationOnTopProperty.AddedCostConcentrate.Name);

        return new ExtraInformationSequenceRowFactory(
            x => editableTotalProperties.Contains(x.InformationPropertyName),
            null,
            x => x.InformationPropertyName == Domain.NorrorelEnums.FormulaTemplateInformationOnTopProperty.PriceList.Name,
            IsParameterEditable());
    }

    public static ExtraInformationSequenceRowFactory ForProductMasterTemplate(ProductMasterTemplate productMasterTemplate, bool UseApprovalRoles)
    {

        // With approval roles, ApprovalStatus is the only editable total property. In both
        // branches the parameter predicate is null, so unlike recipe and ration templates, product
        // master parameter rows are always read-only.
        if (UseApprovalRoles)
        {
            var editableTotalProperties = new List<string>
            { 
                Domain.NorrorelEnums.FormulaTemplateInformationOnTopProperty.ApprovalStatus.Name,
            };
            return new ExtraInformationSequenceRowFactory(
                x => editableTotalProperties.Contains(x.InformationPropertyName),
                null,
                null,
                null);

        }
        return new ExtraInformationSequenceRowFactory(null, null, null, null);
    }

    /// <summary>
    /// A parameter is editable only when its data type is not Table and its value type equals the
    /// "Value" name. A null ParameterValueType fails the second check, so that row is read-only
    /// even though CreateParameterRow displays it as "Value".
    /// </summary>
    private static Func<ExtraParameterInformationValue, bool> IsParameterEditable()
    {
        return x => 
            x.Parameter.DataTypeName != Norrorel.Framework.NorrorelEnums.NorrorelDataType.Table.Name && 
            x.ParameterValueType == Domain.NorrorelEnums.BestmixParameterValueType.Value.Name;
    }
}
