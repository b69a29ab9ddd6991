/*
 * Holds one customer's livestock setup as a single blob object. It has two parameter id lists
 * (criteria and boundary) and four value collections: stage selections, criteria values, boundary
 * values and per-animal values. Each property setter returns early when object.Equals finds the
 * new value equal to the stored one; otherwise it stores the value and raises a change
 * notification. The constructor fills all six properties, so none start out null. Clear resets the
 * two id lists by assigning new collections, and empties the four value collections in place.
 */
namespace Bestmix.Domain.Blobs.Customer
{
public class CustomerLiveStockData : Norrorel.Framework.Blobs.BlobObject
{
    private Norrorel.Framework.Blobs.EntityIdBlobCollection criteriaParameters;
    private Norrorel.Framework.Blobs.EntityIdBlobCollection boundaryParameters;
    private Bestmix.Domain.Blobs.Customer.LivestockStageSelectionValueCollection livestockStageSelection;
    private Bestmix.Domain.Blobs.Customer.LivestockCriteriaParameterValueCollection criteriaParameterValues;
    private Bestmix.Domain.Blobs.Customer.LivestockBoundaryParameterValueCollection boundaryParameterValues;
    private Bestmix.Domain.Blobs.Customer.LivestockAnimalParameterValueCollection animalParameterValues;

    public CustomerLiveStockData()
        : base()
    {
        // Assigning through the property rather than the field also raises a change notification
        // during construction.
        CriteriaParameters = new BlockingEntityIdBlobCollection(Bestmix.Domain.DomainTypes.BestmixDomainType.Parameter);
        BoundaryParameters = new BlockingEntityIdBlobCollection(Bestmix.Domain.DomainTypes.BestmixDomainType.Parameter);
        LivestockStageSelection = new Bestmix.Domain.Blobs.Customer.LivestockStageSelectionValueCollection();
        CriteriaParameterValues = new Bestmix.Domain.Blobs.Customer.LivestockCriteriaParameterValueCollection();
        BoundaryParameterValues = new Bestmix.Domain.Blobs.Customer.LivestockBoundaryParameterValueCollection();
        AnimalParameterValues = new Bestmix.Domain.Blobs.Customer.LivestockAnimalParameterValueCollection();
    }

    /// <summary>
    /// The JsonProperty short names are the keys written to serialized blobs, so changing "CP",
    /// "BP", "LS", "CPV", "BPV" or "APV" would stop existing stored data from loading into these
    /// properties, while renaming the C# property would not.
    /// </summary>
    [Norrorel.Framework.Attributes.DatabaseField]
    [Newtonsoft.Json.JsonProperty("CP")]
    public Norrorel.Framework.Blobs.EntityIdBlobCollection CriteriaParameters
    {
        get { return criteriaParameters; }
        set
        {
            // The comparison uses object.Equals, so assigning the instance already held does
            // nothing and raises no notification.
            if (object.Equals(criteriaParameters, value))
                return;

            criteriaParameters = value;
            NotifyOfPropertyChange();
        }
    }

    [Norrorel.Framework.Attributes.DatabaseField]
    [Newtonsoft.Json.JsonProperty("BP")]
    public Norrorel.Framework.Blobs.EntityIdBlobCollection BoundaryParameters
    {
        get { return boundaryParameters; }
        set
        {
            if (object.Equals(boundaryParameters, value))
                return;

            boundaryParameters = value;
            NotifyOfPropertyChange();
        }
    }

    [Norrorel.Framework.Attributes.DatabaseField]
    [Newtonsoft.Json.JsonProperty("LS")]
    public Bestmix.Domain.Blobs.Customer.LivestockStageSelectionValueCollection LivestockStageSelection
    {
        get { return livestockStageSelection; }
        set
        {
            if (object.Equals(livestockStageSelection, value))
                return;

            livestockStageSelection = value;
            NotifyOfPropertyChange();
        }
    }

    [Norrorel.Framework.Attributes.DatabaseField]
    [Newtonsoft.Json.JsonProperty("CPV")]
    public Bestmix.Domain.Blobs.Customer.LivestockCriteriaParameterValueCollection CriteriaParameterValues
    {
        get { return criteriaParameterValues; }
        set
        {
            if (object.Equals(criteriaParameterValues, value))
                return;

            criteriaParameterValues = value;
            NotifyOfPropertyChange();
        }
    }

    [Norrorel.Framework.Attributes.DatabaseField]
    [Newtonsoft.Json.JsonProperty("BPV")]
    public Bestmix.Domain.Blobs.Customer.LivestockBoundaryParameterValueCollection BoundaryParameterValues
    {
        get { return boundaryParameterValues; }
        set
        {
            if (object.Equals(boundaryParameterValues, value))
                return;

            boundaryParameterValues = value;
            NotifyOfPropertyChange();
        }
    }

    [Norrorel.Framework.Attributes.DatabaseField]
    [Newtonsoft.Json.JsonProperty("APV")]
    public Bestmix.Domain.Blobs.Customer.LivestockAnimalParameterValueCollection AnimalParameterValues
    {
        get { return animalParameterValues; }
        set
        {
            if (object.Equals(animalParameterValues, value))
                return;

            animalParameterValues = value;
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// Code that holds a reference to one of the value collections keeps the same instance after
    /// Clear and sees it emptied, whereas the two id lists are new instances that earlier
    /// references no longer point at.
    /// </summary>
    public void Clear()
    {
        // These go through the setters, so a notification is raised when the new collection is not
        // equal to the old one.
        CriteriaParameters = new Norrorel.Framework.Blobs.EntityIdBlobCollection(Bestmix.Domain.DomainTypes.BestmixDomainType.Parameter);
        BoundaryParameters = new Norrorel.Framework.Blobs.EntityIdBlobCollection(Bestmix.Domain.DomainTypes.BestmixDomainType.Parameter);
        // Clear is called on the existing value collections, so their setters are not involved and
        // no property-change notification comes from this class for them.
        LivestockStageSelection.Clear();
        CriteriaParameterValues.Clear();
        BoundaryParameterValues.Clear();
        AnimalParameterValues.Clear();
    }
}
}
