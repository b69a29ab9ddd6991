/*
 * Tracks one forecast list chosen into a consolidated forecast list, together with its weighting
 * factor. Its save state is derived from fields, not stored flags. ForecastListId is both the link
 * to the parent and the new marker, where 0 means unsaved. ShouldBeDeleted backs IsDeleted, and
 * IsDirty compares Factor with its saved copy FactorInDb. MarkAsSaved, MarkAsNew and MarkAsDeleted
 * move the object between states by writing those fields, and each setter notifies the derived
 * properties that read it.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs;

/// <summary>
/// Another forecast list taken into a consolidated forecast list, weighted by Factor.
/// </summary>
public class ForecastListSelection : ChildDomainObject
{
    private int forecastListId;
    private int selectedForecastListId;
    private double factor;
    private double factorInDb;
    private bool shouldBeDeleted;

    /// <summary>
    /// The key uses only the selected list's id, so the selected list alone identifies the entry,
    /// not its factor or parent.
    /// </summary>
    [JsonIgnore]
    public override string DomainKey => OverwritableObject.CreateDomainKey(SelectedForecastListId);

    [JsonProperty("FLId")]
    public int ForecastListId
    {
        get => forecastListId;
        set
        {
            if (forecastListId == value)
            {
                return;
            }
            forecastListId = value;
            // IsNew is read from this field, so its listeners are told too.
            NotifyOfPropertyChange("IsNew");
            NotifyOfPropertyChange("ForecastListId");
        }
    }

    [JsonIgnore]
    public override bool IsNew => ForecastListId == 0;

    [JsonProperty("SBD")]
    public bool ShouldBeDeleted
    {
        get => shouldBeDeleted;
        set
        {
            if (shouldBeDeleted == value)
            {
                return;
            }
            shouldBeDeleted = value;
            NotifyOfPropertyChange("IsDeleted");
            NotifyOfPropertyChange("ShouldBeDeleted");
        }
    }

    [JsonIgnore]
    public override bool IsDeleted => ShouldBeDeleted;

    /// <summary>
    /// The factor differs from its saved copy.
    /// </summary>
    [JsonIgnore]
    public override bool IsDirty => Factor != FactorInDb;

    public override void MarkAsDeleted() => ShouldBeDeleted = true;

    /// <summary>
    /// Example: a live selection with Factor 0.5 and FactorInDb 0, saved under parent 12, gets
    /// ForecastListId 12 and FactorInDb 0.5, so IsDirty and IsNew both turn false. A deleted one is
    /// reset to id 0 and FactorInDb 0, so it reads as new again. A clean, already-saved selection
    /// is left as it is.
    /// </summary>
    public override void MarkAsSaved(int parentId)
    {
        if (IsDeleted)
        {
            ForecastListId = 0;
            FactorInDb = 0;
        }
        else if (IsDirty || IsNew)
        {
            ForecastListId = parentId;
            FactorInDb = Factor;
        }
    }

    /// <summary>
    /// Clearing FactorInDb makes any non-zero Factor dirty, and clearing the id makes IsNew true,
    /// so the next MarkAsSaved writes the new parent id.
    /// </summary>
    public override void MarkAsNew()
    {
        FactorInDb = 0;
        ForecastListId = 0;
    }

    [DomainKeyField(1)]
    [ProtectedField]
    [JsonProperty("SFLId")]
    [DatabaseField]
    public int SelectedForecastListId
    {
        get => selectedForecastListId;
        set
        {
            if (selectedForecastListId == value)
            {
                return;
            }
            selectedForecastListId = value;
            // DomainKey and SelectedForecastList are both derived from this id, so each is
            // notified.
            NotifyOfPropertyChange("DomainKey");
            NotifyOfPropertyChange("SelectedForecastList");
            NotifyOfPropertyChange("SelectedForecastListId");
        }
    }

    [JsonIgnore]
    public ListForecastList SelectedForecastList => GetListObject<ListForecastList>(SelectedForecastListId);

    [JsonProperty("F")]
    [DatabaseField]
    public double Factor
    {
        get => factor;
        set
        {
            if (factor == value)
            {
                return;
            }
            factor = value;
            // Factor is compared exactly with FactorInDb, so any change, however small, leaves the
            // object dirty until it is marked saved.
            NotifyOfPropertyChange("IsDirty");
            NotifyOfPropertyChange("Factor");
        }
    }

    [JsonProperty("DBF")]
    public double FactorInDb
    {
        get => factorInDb;
        set
        {
            if (factorInDb == value)
            {
                return;
            }
            factorInDb = value;
            NotifyOfPropertyChange("IsDirty");
            NotifyOfPropertyChange("FactorInDb");
        }
    }
}
