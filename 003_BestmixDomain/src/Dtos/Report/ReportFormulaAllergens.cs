/*
 * Defines a report collection of per-allergen values and the value type it holds. Each value is
 * keyed by its allergen id alone and resolves the allergen list object from that id. It also
 * carries a calculated status, a declaration status and several nullable amounts. Every setter
 * returns early when the value is unchanged and otherwise raises a change notice, and the allergen
 * id setter also notifies the domain key and the allergen. All status and amount properties are
 * kept out of JSON and are tagged to appear in report layouts only when the Recipe dimension is
 * presented.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Reporting;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Report;

/// <summary>
/// A typed collection of allergen values; both constructors defer to the base, and the second fills
/// it from the given values.
/// </summary>
public class ReportFormulaAllergens : ReportValueCollection<ReportFormulaAllergensValue>{

    public ReportFormulaAllergens(){
    }

    public ReportFormulaAllergens(IEnumerable<ReportFormulaAllergensValue> blobvalues) : base(blobvalues){
    }
}

public class ReportFormulaAllergensValue : BlobValue{

    [JsonIgnore]
    public override string DomainKey => CreateDomainKey(AllergenId);

    private int allergenId;
    [DomainKeyField(1)]
    public int AllergenId{
        get => allergenId;
        set{
            if(allergenId == value){
                return;
            }

            allergenId = value;
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(Allergen));
            NotifyOfPropertyChange(nameof(AllergenId));
        }
    }

    /// <summary>
    /// Tagged for tree table layouts, unlike the other report columns, and resolved from AllergenId
    /// on each read.
    /// </summary>
    [JsonIgnore]

    [ReportProperty("Allergen", showInLayout: ReportPropertyAttribute.ShowReportProperty.TreeTable)]
    public ListAllergen Allergen => GetListObject<ListAllergen>(AllergenId);

    private string calculatedStatus;
    [JsonIgnore]
    [ReportProperty("Calculated status", showInLayout: ReportPropertyAttribute.ShowReportProperty.WhenDimensionPresented, dimensionNames:"Recipe")]
    public string CalculatedStatus{
        get => calculatedStatus;
        set{
            // Ordinal string comparison in which two nulls count as equal, so setting null again
            // raises nothing.
            if(string.Equals(calculatedStatus, value)){
                return;
            }

            calculatedStatus = value;
            NotifyOfPropertyChange(nameof(CalculatedStatus));
        }
    }

    private string declarationStatus;
    [JsonIgnore]
    [ReportProperty("Declaration status", showInLayout: ReportPropertyAttribute.ShowReportProperty.WhenDimensionPresented, dimensionNames:"Recipe")]
    public string DeclarationStatus{
        get => declarationStatus;
        set{
            if(string.Equals(declarationStatus, value)){
                return;
            }

            declarationStatus = value;
            NotifyOfPropertyChange(nameof(DeclarationStatus));
        }
    }

    private double? allergenValue;
    [JsonIgnore]
    [ReportProperty("Value", showInLayout: ReportPropertyAttribute.ShowReportProperty.WhenDimensionPresented, dimensionNames:"Recipe")]
    public double? AllergenValue{
        get => allergenValue;
        set{
            // Static object.Equals on boxed nullables: null equals null, and a value equals only
            // the same double, so 0 and null differ and 0 to null raises a notice.
            if(Equals(allergenValue, value)){
                return;
            }

            allergenValue = value;
            NotifyOfPropertyChange(nameof(AllergenValue));
        }
    }

    /// <summary>
    /// The max CC, particulate and total CC amounts follow the same setter pattern as the value
    /// above.
    /// </summary>
    private double? allergenMaxCCValue;
    [JsonIgnore]
    [ReportProperty("Max CC value", showInLayout: ReportPropertyAttribute.ShowReportProperty.WhenDimensionPresented, dimensionNames:"Recipe")]
    public double? AllergenMaxCCValue{
        get => allergenMaxCCValue;
        set{
            if(Equals(allergenMaxCCValue, value)){
                return;
            }

            allergenMaxCCValue = value;
            NotifyOfPropertyChange(nameof(AllergenMaxCCValue));
        }
    }

    private double? allergenParticulateValue;
    [JsonIgnore]
    [ReportProperty("Particulate value", showInLayout: ReportPropertyAttribute.ShowReportProperty.WhenDimensionPresented, dimensionNames:"Recipe")]
    public double? AllergenParticulateValue{
        get => allergenParticulateValue;
        set{
            if(Equals(allergenParticulateValue, value)){
                return;
            }

            allergenParticulateValue = value;
            NotifyOfPropertyChange(nameof(AllergenParticulateValue));
        }
    }

    private double? allergenTotalCcValue;
    [JsonIgnore]
    [ReportProperty("Total CC value", showInLayout: ReportPropertyAttribute.ShowReportProperty.WhenDimensionPresented, dimensionNames:"Recipe")]
    public double? AllergenTotalCcValue{
        get => allergenTotalCcValue;
        set{
            if(Equals(allergenTotalCcValue, value)){
                return;
            }

            allergenTotalCcValue = value;
            NotifyOfPropertyChange(nameof(AllergenTotalCcValue));
        }
    }
}
