/*
 * Holds twenty-six values for an overview entry on an OverviewObject: strings, a plain int, three
 * bools, nullable ints, nullable doubles, a nullable date and two DateTime stamps. Each setter
 * compares the incoming value with its backing field using a comparison chosen by type: ordinal
 * for strings, != for int and bool, and Equals for DateTime and the nullable types. On a
 * difference it stores the value and then calls OnPropertyChanged with the property's key from
 * OverviewPropertyKeys. The same key names, such as Code and Description, are used by the other
 * overview classes shown. No property reads another, so the order of assignments does not matter.
 */
using System;
using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects
{    
	public class OverviewProductionOrder: OverviewObject
    {
		#region Internal Variables

        /// <summary>
        /// Until first assignment, the strings and nullable fields are null, poNumber is 0, the
        /// three flags are false, and the two DateTime stamps are DateTime.MinValue.
        /// </summary>
        private string code;
        private string description;
        private string extendedDescription;
        private string folderDisplayValue;
        private string domainSubType;
        private string productionOrderTemplateDescriptionOrNoDescription;
        private int poNumber;
        private string internalReference;
        private string productCode;
        private string productDescription;
        private int? productVersion;
        private double? visualIngoingQuantity;
        private double? visualQuantity;
        private string siteDescriptionOrNoDescription;
        private string customerDescriptionOrNoDescription;
        private DateTime? productionDateLocal;
        private string productionLineDescriptionOrNoDescription;
        private bool isApproved;
        private bool isArchived;
        private bool isExported;
        private int? sequence;
        private string modifiedByUserName;
        private DateTime modifiedOnLocalTime;
        private string createdByUserName;
        private DateTime createdOnLocalTime;
        private string debugValue;

        #endregion Internal Variables

		#region Common Attributes

        public string Code
        {
            get { return this.code; }
            set
            {
                // Ordinal comparison treats case and every character as significant. Stored "PO-7"
                // and incoming "po-7" differ, so the setter updates the field and notifies, while
                // a second "po-7" is then ignored.
                if (!string.Equals(code, value, StringComparison.Ordinal))
                {
                    // Whatever arrives is kept as is. Null is stored as null rather than
                    // normalised to an empty string, so readers must allow for a null Code.
                    if (value != null)
                    {
                        code = value;
                    }
                    else
                    {
                        code = null;
                    }
                        
                    // Storing first and notifying second means a listener that reads Code during
                    // the callback gets the value just set.
                    this.OnPropertyChanged(OverviewPropertyKeys.Code);
                }
            }
        }
        public string Description
        {
            get { return this.description; }
            set
            {
                if (!string.Equals(description, value, StringComparison.Ordinal))
                {
                    if (value != null)
                    {
                        description = value;
                    }
                    else
                    {
                        description = null;
                    }
                        
                    this.OnPropertyChanged(OverviewPropertyKeys.Description);
                }
            }
        }
        public string ExtendedDescription
        {
            get { return this.extendedDescription; }
            set
            {
                if (!string.Equals(extendedDescription, value, StringComparison.Ordinal))
                {
                    if (value != null)
                    {
                        extendedDescription = value;
                    }
                    else
                    {
                        extendedDescription = null;
                    }
                        
                    this.OnPropertyChanged(OverviewPropertyKeys.ExtendedDescription);
                }
            }
        }
        public string FolderDisplayValue
        {
            get { return this.folderDisplayValue; }
            set
            {
                if (!string.Equals(folderDisplayValue, value, StringComparison.Ordinal))
                {
                    if (value != null)
                    {
                        folderDisplayValue = value;
                    }
                    else
                    {
                        folderDisplayValue = null;
                    }
                        
                    this.OnPropertyChanged(OverviewPropertyKeys.FolderDisplayValue);
                }
            }
        }
        public string DomainSubType
        {
            get { return this.domainSubType; }
            set
            {
                // Null and "" are not equal under string.Equals. Moving DomainSubType from "" to
                // null, or back, counts as a change and notifies.
                if (!string.Equals(domainSubType, value, StringComparison.Ordinal))
                {
                    if (value != null)
                    {
                        domainSubType = value;
                    }
                    else
                    {
                        domainSubType = null;
                    }
                        
                    this.OnPropertyChanged(OverviewPropertyKeys.DomainSubType);
                }
            }
        }
        public string ProductionOrderTemplateDescriptionOrNoDescription
        {
            get { return this.productionOrderTemplateDescriptionOrNoDescription; }
            set
            {
                if (!string.Equals(productionOrderTemplateDescriptionOrNoDescription, value, StringComparison.Ordinal))
                {
                    if (value != null)
                    {
                        productionOrderTemplateDescriptionOrNoDescription = value;
                    }
                    else
                    {
                        productionOrderTemplateDescriptionOrNoDescription = null;
                    }
                        
                    // This setter reports under the template key only. Related text such as
                    // Description keeps its own, separate notifications.
                    this.OnPropertyChanged(OverviewPropertyKeys.ProductionOrderTemplateDescriptionOrNoDescription);
                }
            }
        }
        public int PONumber
        {
            get { return this.poNumber; }
            set
            {
                // This is a plain integer comparison. PONumber cannot be null, so an entry never
                // assigned one reads 0, and assigning 0 to it reports nothing.
                if (poNumber != value)
                {
                    poNumber = value;
                        
                    this.OnPropertyChanged(OverviewPropertyKeys.PONumber);
                }
            }
        }
        public string InternalReference
        {
            get { return this.internalReference; }
            set
            {
                // Trailing spaces count under ordinal comparison. "REF1 " and "REF1" differ, so
                // trimming a stored reference produces a notification.
                if (!string.Equals(internalReference, value, StringComparison.Ordinal))
                {
                    if (value != null)
                    {
                        internalReference = value;
                    }
                    else
                    {
                        internalReference = null;
                    }
                        
                    this.OnPropertyChanged(OverviewPropertyKeys.InternalReference);
                }
            }
        }
        public string ProductCode
        {
            get { return this.productCode; }
            set
            {
                if (!string.Equals(productCode, value, StringComparison.Ordinal))
                {
                    if (value != null)
                    {
                        productCode = value;
                    }
                    else
                    {
                        productCode = null;
                    }
                        
                    // ProductCode and ProductDescription notify separately. Setting both sends two
                    // notifications, one per key, in the order the caller assigns them.
                    this.OnPropertyChanged(OverviewPropertyKeys.ProductCode);
                }
            }
        }
        public string ProductDescription
        {
            get { return this.productDescription; }
            set
            {
                if (!string.Equals(productDescription, value, StringComparison.Ordinal))
                {
                    if (value != null)
                    {
                        productDescription = value;
                    }
                    else
                    {
                        productDescription = null;
                    }
                        
                    this.OnPropertyChanged(OverviewPropertyKeys.ProductDescription);
                }
            }
        }
        public int? ProductVersion
        {
            get { return this.productVersion; }
            set
            {
                // Nullable Equals treats two empty values as equal and an empty value as different
                // from any number. Null to null is skipped, while null to 0 stores 0 and notifies.
                // Calling Equals on an empty value does not throw, because Nullable is a struct.
                if (!value.Equals(productVersion))
                {
                    productVersion = value;
                        
                    this.OnPropertyChanged(OverviewPropertyKeys.ProductVersion);
                }
            }
        }
        public double? VisualIngoingQuantity
        {
            get { return this.visualIngoingQuantity; }
            set
            {
                // double.Equals, unlike ==, treats NaN as equal to NaN, so a second NaN assignment
                // is ignored. It also treats 0.0 and -0.0 as equal, so a change in the sign of
                // zero keeps the stored value and sends nothing.
                if (!value.Equals(visualIngoingQuantity))
                {
                    visualIngoingQuantity = value;
                        
                    this.OnPropertyChanged(OverviewPropertyKeys.VisualIngoingQuantity);
                }
            }
        }
        public double? VisualQuantity
        {
            get { return this.visualQuantity; }
            set
            {
                // The comparison is exact to the last bit. 0.1 + 0.2 and 0.3 are different
                // doubles, so replacing one with the other stores the new value and notifies.
                if (!value.Equals(visualQuantity))
                {
                    visualQuantity = value;
                        
                    this.OnPropertyChanged(OverviewPropertyKeys.VisualQuantity);
                }
            }
        }
        public string SiteDescriptionOrNoDescription
        {
            get { return this.siteDescriptionOrNoDescription; }
            set
            {
                if (!string.Equals(siteDescriptionOrNoDescription, value, StringComparison.Ordinal))
                {
                    if (value != null)
                    {
                        siteDescriptionOrNoDescription = value;
                    }
                    else
                    {
                        siteDescriptionOrNoDescription = null;
                    }
                        
                    this.OnPropertyChanged(OverviewPropertyKeys.SiteDescriptionOrNoDescription);
                }
            }
        }
        public string CustomerDescriptionOrNoDescription
        {
            get { return this.customerDescriptionOrNoDescription; }
            set
            {
                if (!string.Equals(customerDescriptionOrNoDescription, value, StringComparison.Ordinal))
                {
                    if (value != null)
                    {
                        customerDescriptionOrNoDescription = value;
                    }
                    else
                    {
                        customerDescriptionOrNoDescription = null;
                    }
                        
                    this.OnPropertyChanged(OverviewPropertyKeys.CustomerDescriptionOrNoDescription);
                }
            }
        }
        public DateTime? ProductionDateLocal
        {
            get { return this.productionDateLocal; }
            set
            {
                // For a nullable date, Equals compares the inner DateTime by ticks. Null against
                // null is skipped, and a value with equal ticks but a different Kind is ignored,
                // so the stored Kind stays.
                if (!value.Equals(productionDateLocal))
                {
                    productionDateLocal = value;
                        
                    this.OnPropertyChanged(OverviewPropertyKeys.ProductionDateLocal);
                }
            }
        }
        public string ProductionLineDescriptionOrNoDescription
        {
            get { return this.productionLineDescriptionOrNoDescription; }
            set
            {
                if (!string.Equals(productionLineDescriptionOrNoDescription, value, StringComparison.Ordinal))
                {
                    if (value != null)
                    {
                        productionLineDescriptionOrNoDescription = value;
                    }
                    else
                    {
                        productionLineDescriptionOrNoDescription = null;
                    }
                        
                    // An empty-description case arrives as whatever text the caller supplies. The
                    // setter stores it unchanged and applies no substitution of its own.
                    this.OnPropertyChanged(OverviewPropertyKeys.ProductionLineDescriptionOrNoDescription);
                }
            }
        }
        public bool IsApproved
        {
            get { return this.isApproved; }
            set
            {
                // Flags use direct comparison, so setting IsApproved to true twice sends one
                // notification, not two.
                if (isApproved != value)
                {
                    isApproved = value;
                        
                    this.OnPropertyChanged(OverviewPropertyKeys.IsApproved);
                }
            }
        }
        public bool IsArchived
        {
            get { return this.isArchived; }
            set
            {
                if (isArchived != value)
                {
                    isArchived = value;
                        
                    this.OnPropertyChanged(OverviewPropertyKeys.IsArchived);
                }
            }
        }
        public bool IsExported
        {
            get { return this.isExported; }
            set
            {
                // Each flag has its own key. A change to IsExported does not report IsApproved or
                // IsArchived, even if a caller sets them together.
                if (isExported != value)
                {
                    isExported = value;
                        
                    this.OnPropertyChanged(OverviewPropertyKeys.IsExported);
                }
            }
        }
        public int? Sequence
        {
            get { return this.sequence; }
            set
            {
                // Sequence uses the same nullable comparison as ProductVersion. Clearing a
                // sequence of 5 back to null is a change and is reported.
                if (!value.Equals(sequence))
                {
                    sequence = value;
                        
                    this.OnPropertyChanged(OverviewPropertyKeys.Sequence);
                }
            }
        }
        public string ModifiedByUserName
        {
            get { return this.modifiedByUserName; }
            set
            {
                if (!string.Equals(modifiedByUserName, value, StringComparison.Ordinal))
                {
                    if (value != null)
                    {
                        modifiedByUserName = value;
                    }
                    else
                    {
                        modifiedByUserName = null;
                    }
                        
                    this.OnPropertyChanged(OverviewPropertyKeys.ModifiedByUserName);
                }
            }
        }
        public DateTime ModifiedOnLocalTime
        {
            get { return this.modifiedOnLocalTime; }
            set
            {
                // Two stamps with equal ticks compare equal whatever their Kind. Re-assigning the
                // same moment with a different Kind leaves the field and its Kind untouched and
                // reports nothing.
                if (!value.Equals(modifiedOnLocalTime))
                {
                    modifiedOnLocalTime = value;
                        
                    this.OnPropertyChanged(OverviewPropertyKeys.ModifiedOnLocalTime);
                }
            }
        }
        public string CreatedByUserName
        {
            get { return this.createdByUserName; }
            set
            {
                if (!string.Equals(createdByUserName, value, StringComparison.Ordinal))
                {
                    if (value != null)
                    {
                        createdByUserName = value;
                    }
                    else
                    {
                        createdByUserName = null;
                    }
                        
                    // The creator and modifier names are reported under separate keys, so updating
                    // one does not tell listeners about the other.
                    this.OnPropertyChanged(OverviewPropertyKeys.CreatedByUserName);
                }
            }
        }
        public DateTime CreatedOnLocalTime
        {
            get { return this.createdOnLocalTime; }
            set
            {
                // A fresh entry holds DateTime.MinValue here, so assigning DateTime.MinValue first
                // produces no notification.
                if (!value.Equals(createdOnLocalTime))
                {
                    createdOnLocalTime = value;
                        
                    this.OnPropertyChanged(OverviewPropertyKeys.CreatedOnLocalTime);
                }
            }
        }
        public string DebugValue
        {
            get { return this.debugValue; }
            set
            {
                if (!string.Equals(debugValue, value, StringComparison.Ordinal))
                {
                    if (value != null)
                    {
                        debugValue = value;
                    }
                    else
                    {
                        debugValue = null;
                    }
                        
                    // The debug text follows the same ordinal rule as the other strings. Only an
                    // actual character difference reaches OnPropertyChanged.
                    this.OnPropertyChanged(OverviewPropertyKeys.DebugValue);
                }
            }
        }
        #endregion Common Attributes
    }
}
