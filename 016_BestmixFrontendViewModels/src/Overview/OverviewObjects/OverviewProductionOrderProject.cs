/*
 * Carries eleven values on an OverviewObject, nine strings and two DateTime stamps, and reports
 * changes through the inherited OnPropertyChanged. A caller writes through the setters. Each
 * setter stores the value only when it differs from the backing field and then passes the matching
 * OverviewPropertyKeys entry on. The getters return the fields unchanged. The fields are
 * independent of one another, so no setter depends on another having run first.
 */
using System;
using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects
{    
	public class OverviewProductionOrderProject: OverviewObject
    {
		#region Internal Variables

        /// <summary>
        /// Before any assignment, the nine string fields are null and the two timestamp fields are
        /// DateTime.MinValue.
        /// </summary>
        private string code;
        private string description;
        private string extendedDescription;
        private string folderDisplayValue;
        private string domainSubType;
        private string productionOrderProjectTemplateDescriptionOrNoDescription;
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
                // Ordinal comparison makes every character and its case count. Stored "P1" and
                // incoming "p1" differ, so the new code is stored and reported, and repeating "p1"
                // afterwards is ignored.
                if (!string.Equals(code, value, StringComparison.Ordinal))
                {
                    // The incoming value is stored unchanged, including null, so a cleared code
                    // reads back as null, not as an empty string.
                    if (value != null)
                    {
                        code = value;
                    }
                    else
                    {
                        code = null;
                    }
                        
                    // OnPropertyChanged runs after the field is written, so code that responds to
                    // it reads the updated Code.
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
                // Null and the empty string are distinct here, so switching DomainSubType between
                // them notifies each time.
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
        public string ProductionOrderProjectTemplateDescriptionOrNoDescription
        {
            get { return this.productionOrderProjectTemplateDescriptionOrNoDescription; }
            set
            {
                if (!string.Equals(productionOrderProjectTemplateDescriptionOrNoDescription, value, StringComparison.Ordinal))
                {
                    if (value != null)
                    {
                        productionOrderProjectTemplateDescriptionOrNoDescription = value;
                    }
                    else
                    {
                        productionOrderProjectTemplateDescriptionOrNoDescription = null;
                    }
                        
                    // Only the template text key is reported. Other properties that a screen might
                    // derive from the template are not notified by this setter.
                    this.OnPropertyChanged(OverviewPropertyKeys.ProductionOrderProjectTemplateDescriptionOrNoDescription);
                }
            }
        }
        public string ModifiedByUserName
        {
            get { return this.modifiedByUserName; }
            set
            {
                // An unchanged modifier name is dropped before the store, so no notification goes
                // out for it.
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
                // DateTime.Equals looks at ticks only. A Local stamp replaced by a Utc stamp with
                // the same ticks is treated as equal, so the Local value is kept and nothing is
                // reported.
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
                        
                    this.OnPropertyChanged(OverviewPropertyKeys.CreatedByUserName);
                }
            }
        }
        public DateTime CreatedOnLocalTime
        {
            get { return this.createdOnLocalTime; }
            set
            {
                // Because the field starts at DateTime.MinValue, an initial assignment of
                // DateTime.MinValue is silent, while any other first stamp notifies.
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
                        
                    // This is the last setter. Like the rest, it notifies once for each real
                    // change of the debug text.
                    this.OnPropertyChanged(OverviewPropertyKeys.DebugValue);
                }
            }
        }
        #endregion Common Attributes
    }
}
