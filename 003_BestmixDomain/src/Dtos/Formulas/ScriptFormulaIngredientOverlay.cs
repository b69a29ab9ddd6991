/*
 * Exposes one nutrient's analysis values without storing them. ValueOnProduct and ValueOnDryMatter
 * call the get and set delegates, passing the nutrient Id and the analysis base. Only the
 * three-argument constructor supplies those delegates, so the value properties work only on
 * instances built that way.
 */
namespace Bestmix.Domain.Dtos.Formulas;

using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using NorrorelEnums;
using Newtonsoft.Json;

public class ScriptFormulaIngredientOverlay : BlobValue
{
    private Func<int, BestmixAnalysisBase, double?> _getAnalysisValue = null!;
    private Action<int, BestmixAnalysisBase, double?> _setAnalysisValue = null!;

    [JsonIgnore]
    public override string DomainKey => OverwritableObject.CreateDomainKey(Id);

    public ScriptFormulaIngredientOverlay()
    {
    }

    public ScriptFormulaIngredientOverlay(
        int nutrientId,
        Func<int, BestmixAnalysisBase, double?> getAnalysisValue,
        Action<int, BestmixAnalysisBase, double?> setAnalysisValue)
    {
        Id = nutrientId;
        _getAnalysisValue = getAnalysisValue;
        _setAnalysisValue = setAnalysisValue;
    }

    [JsonIgnore]
    [DomainKeyField(1)]
    public int Id
    {
        get => field;

        // Id can change only inside the class. DomainKey and both values depend on it, which is
        // why it raises the extra notifications.
        private set
        {
            field = value;

            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(ValueOnProduct));
            NotifyOfPropertyChange(nameof(ValueOnDryMatter));
            NotifyOfPropertyChange(nameof(Id));
        }
    }

    [JsonIgnore]
    public double? ValueOnProduct
    {
        get => _getAnalysisValue(Id, BestmixAnalysisBase.OnProduct);
        set
        {
            // The delegate writes first, so listeners notified afterwards read the new value back
            // through the getter.
            _setAnalysisValue(Id, BestmixAnalysisBase.OnProduct, value);

            NotifyOfPropertyChange();
        }
    }

    [JsonIgnore]
    public double? ValueOnDryMatter
    {
        get => _getAnalysisValue(Id, BestmixAnalysisBase.OnDryMatter);
        set
        {
            _setAnalysisValue(Id, BestmixAnalysisBase.OnDryMatter, value);

            NotifyOfPropertyChange();
        }
    }
}
