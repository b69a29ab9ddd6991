/*
 * Holds the display values for one lot row in an overview, each as a private field behind a public
 * property. Every setter compares the incoming value with the stored one and returns early when
 * they are equal; otherwise it stores the value and then calls NotifyOfPropertyChange with the
 * matching Key entry. Strings are compared ordinally, nullable dates and quantities with
 * Nullable.Equals, plain dates with DateTime.Equals, the flag with ==, and the material, storage
 * bin and analysis collection with object.Equals. No property is derived from another here, so
 * whoever fills the object must set each value itself.
 */
using System;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

public class OverviewLot : OverviewObject
{
    private string code;
    public string Code
    {
        get => code;
        set
        {
            // Ordinal comparison matches char codes exactly, so changing "ab" to "AB" counts as a
            // change and notifies, while assigning the same text again, or null over null, returns
            // before anything happens.
            if (string.Equals(code, value, StringComparison.Ordinal))
                return;
            // The field is written before the notification so that a listener reading Code back in
            // response sees the new value; with the two steps swapped it would still get the old
            // one.
            code = value;
            NotifyOfPropertyChange(Key.Code);
        }
    }

    private string description;
    public string Description
    {
        get => description;
        set
        {
            if (string.Equals(description, value, StringComparison.Ordinal))
                return;
            description = value;
            NotifyOfPropertyChange(Key.Description);
        }
    }
    private string extendedDescription;
    public string ExtendedDescription
    {
        get => extendedDescription;
        set
        {
            if (string.Equals(extendedDescription, value, StringComparison.Ordinal))
                return;
            extendedDescription = value;
            NotifyOfPropertyChange(Key.ExtendedDescription);
        }
    }
    private string folderDisplayValue;
    public string FolderDisplayValue
    {
        get => folderDisplayValue;
        set
        {
            if (string.Equals(folderDisplayValue, value, StringComparison.Ordinal))
                return;
            folderDisplayValue = value;
            NotifyOfPropertyChange(Key.FolderDisplayValue);
        }
    }
    private IMaterial linkedMaterial;
    public IMaterial LinkedMaterial
    {
        get => linkedMaterial;
        set
        {
            // object.Equals is true for two nulls or the same instance, false when only one side
            // is null, and otherwise uses the stored material's own Equals, so two distinct
            // IMaterial objects count as equal only if that Equals says so.
            if (Equals(linkedMaterial, value))
                return;
            linkedMaterial = value;
            NotifyOfPropertyChange(Key.LinkedMaterial);
        }
    }
    private string siteDescription;
    public string SiteDescription
    {
        get => siteDescription;
        set
        {
            if (string.Equals(siteDescription, value, StringComparison.Ordinal))
                return;
            siteDescription = value;
            NotifyOfPropertyChange(Key.SiteDescription);
        }
    }
    private ListStorageBin storageBinEntity;
    public ListStorageBin StorageBinEntity
    {
        get => storageBinEntity;
        set
        {
            // Same rule as LinkedMaterial: a ListStorageBin that its own Equals reports as equal
            // leaves the field unchanged and raises no notification.
            if (Equals(storageBinEntity, value))
                return;
            storageBinEntity = value;
            NotifyOfPropertyChange(Key.StorageBinEntity);
        }
    }
    private string storageBinDescription;
    public string StorageBinDescription
    {
        get => storageBinDescription;
        set
        {
            if (string.Equals(storageBinDescription, value, StringComparison.Ordinal))
                return;
            storageBinDescription = value;
            NotifyOfPropertyChange(Key.StorageBinDescription);
        }
    }
    private string storageLocation;
    public string StorageLocation
    {
        get => storageLocation;
        set
        {
            if (string.Equals(storageLocation, value, StringComparison.Ordinal))
                return;
            storageLocation = value;
            NotifyOfPropertyChange(Key.StorageLocation);
        }
    }
    private string lotTemplateDescriptionOrNoDescription;
    public string LotTemplateDescriptionOrNoDescription
    {
        get => lotTemplateDescriptionOrNoDescription;
        set
        {
            // The text is stored exactly as given; this class does not supply a replacement when
            // the lot template has no description.
            if (string.Equals(lotTemplateDescriptionOrNoDescription, value, StringComparison.Ordinal))
                return;
            lotTemplateDescriptionOrNoDescription = value;
            NotifyOfPropertyChange(Key.LotTemplateDescriptionOrNoDescription);
        }
    }
    private DateTime? intakeDateLocal;
    public DateTime? IntakeDateLocal
    {
        get => intakeDateLocal;
        set
        {
            // Nullable.Equals treats two nulls as equal and a null against a date as different, so
            // both clearing a set date and setting a cleared one notify; two dates are compared by
            // ticks only, ignoring DateTimeKind.
            if (Nullable.Equals(intakeDateLocal, value))
                return;
            intakeDateLocal = value;
            NotifyOfPropertyChange(Key.IntakeDateLocal);
        }
    }
    private DateTime? availableDateLocal;
    public DateTime? AvailableDateLocal
    {
        get => availableDateLocal;
        set
        {
            if (Nullable.Equals(availableDateLocal, value))
                return;
            availableDateLocal = value;
            NotifyOfPropertyChange(Key.AvailableDateLocal);
        }
    }
    private DateTime? shelflifeDateLocal;
    public DateTime? ShelflifeDateLocal
    {
        get => shelflifeDateLocal;
        set
        {
            if (Nullable.Equals(shelflifeDateLocal, value))
                return;
            shelflifeDateLocal = value;
            NotifyOfPropertyChange(Key.ShelflifeDateLocal);
        }
    }
    private double? visualAvailableQuantity;
    public double? VisualAvailableQuantity
    {
        get => visualAvailableQuantity;
        set
        {
            // For double? Nullable.Equals ends in double.Equals, which, unlike ==, counts NaN as
            // equal to NaN, so writing NaN twice notifies only once; 0.0 and -0.0 also count as
            // equal.
            if (Nullable.Equals(visualAvailableQuantity, value))
                return;
            visualAvailableQuantity = value;
            NotifyOfPropertyChange(Key.VisualAvailableQuantity);
        }
    }
    private double? visualAllocatedQuantity;
    public double? VisualAllocatedQuantity
    {
        get => visualAllocatedQuantity;
        set
        {
            if (Nullable.Equals(visualAllocatedQuantity, value))
                return;
            visualAllocatedQuantity = value;
            NotifyOfPropertyChange(Key.VisualAllocatedQuantity);
        }
    }
    private double? visualQuantity;
    public double? VisualQuantity
    {
        get => visualQuantity;
        set
        {
            if (Nullable.Equals(visualQuantity, value))
                return;
            visualQuantity = value;
            // None of the three quantities is kept in step with the others here; setting
            // VisualQuantity does not touch VisualAvailableQuantity or VisualAllocatedQuantity.
            NotifyOfPropertyChange(Key.VisualQuantity);
        }
    }
    private string statusDescriptionOrNoDescription;
    public string StatusDescriptionOrNoDescription
    {
        get => statusDescriptionOrNoDescription;
        set
        {
            if (string.Equals(statusDescriptionOrNoDescription, value, StringComparison.Ordinal))
                return;
            statusDescriptionOrNoDescription = value;
            NotifyOfPropertyChange(Key.StatusDescriptionOrNoDescription);
        }
    }
    private string internalReference;
    public string InternalReference
    {
        get => internalReference;
        set
        {
            if (string.Equals(internalReference, value, StringComparison.Ordinal))
                return;
            internalReference = value;
            NotifyOfPropertyChange(Key.InternalReference);
        }
    }
    private string externalReference;
    public string ExternalReference
    {
        get => externalReference;
        set
        {
            if (string.Equals(externalReference, value, StringComparison.Ordinal))
                return;
            externalReference = value;
            NotifyOfPropertyChange(Key.ExternalReference);
        }
    }
    private bool isArchived;
    public bool IsArchived
    {
        get => isArchived;
        set
        {
            // A plain bool needs no helper; only a real flip between true and false notifies.
            if (isArchived == value)
                return;
            isArchived = value;
            NotifyOfPropertyChange(Key.IsArchived);
        }
    }
    private string modifiedByUserName;
    public string ModifiedByUserName
    {
        get => modifiedByUserName;
        set
        {
            if (string.Equals(modifiedByUserName, value, StringComparison.Ordinal))
                return;
            modifiedByUserName = value;
            NotifyOfPropertyChange(Key.ModifiedByUserName);
        }
    }
    private DateTime modifiedOnLocalTime;
    public DateTime ModifiedOnLocalTime
    {
        get => modifiedOnLocalTime;
        set
        {
            // DateTime.Equals compares ticks and ignores Kind, so replacing a Local value with an
            // Unspecified one of the same ticks is treated as no change; until set, the field
            // holds default(DateTime), which is DateTime.MinValue.
            if (DateTime.Equals(modifiedOnLocalTime, value))
                return;
            modifiedOnLocalTime = value;
            NotifyOfPropertyChange(Key.ModifiedOnLocalTime);
        }
    }
    private string createdByUserName;
    public string CreatedByUserName
    {
        get => createdByUserName;
        set
        {
            if (string.Equals(createdByUserName, value, StringComparison.Ordinal))
                return;
            createdByUserName = value;
            NotifyOfPropertyChange(Key.CreatedByUserName);
        }
    }
    private DateTime createdOnLocalTime;
    public DateTime CreatedOnLocalTime
    {
        get => createdOnLocalTime;
        set
        {
            if (DateTime.Equals(createdOnLocalTime, value))
                return;
            createdOnLocalTime = value;
            NotifyOfPropertyChange(Key.CreatedOnLocalTime);
        }
    }
    private string debugValue;
    public string DebugValue
    {
        get => debugValue;
        set
        {
            if (string.Equals(debugValue, value, StringComparison.Ordinal))
                return;
            debugValue = value;
            NotifyOfPropertyChange(Key.DebugValue);
        }
    }
    private NorrorelObservableCollection<LotAnalysisOverviewRow> analysisValues;
    public NorrorelObservableCollection<LotAnalysisOverviewRow> AnalysisValues
    {
        get => analysisValues;
        set
        {
            // Only replacing the collection instance is caught here; adding, removing or editing
            // rows inside the same NorrorelObservableCollection never passes through this setter
            // and so raises no Key.AnalysisValues notification from this class.
            if (Equals(analysisValues, value))
                return;
            analysisValues = value;
            NotifyOfPropertyChange(Key.AnalysisValues);
        }
    }
}
