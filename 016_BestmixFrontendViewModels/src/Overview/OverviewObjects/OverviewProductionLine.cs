/*
 * Keeps nine values on an OverviewObject, seven strings and two DateTime stamps, and signals each
 * real change by handing the matching OverviewPropertyKeys entry to the inherited
 * OnPropertyChanged. Values come in only through the setters and go out through the getters. No
 * getter computes anything, and no property depends on another. Each setter follows the same
 * steps: compare with the backing field, store, then notify. An unchanged assignment is dropped
 * before the store.
 */
using System;
using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects
{    
	public class OverviewProductionLine: OverviewObject
    {
		#region Internal Variables

        /// <summary>
        /// Until a setter runs, the string fields are null and the two timestamp fields hold
        /// DateTime.MinValue.
        /// </summary>
        private string code;
        private string description;
        private string extendedDescription;
        private string folderDisplayValue;
        private string modifiedByUserName;
        private DateTime modifiedOnLocalTime;
        private string debugValue;
        private string createdByUserName;
        private DateTime createdOnLocalTime;

        #endregion Internal Variables

		#region Common Attributes

        public string Code
        {
            get { return this.code; }
            set
            {
                // Ordinal comparison uses no culture rules. "L1" and "l1" are different, so the
                // setter stores the new spelling and reports it.
                if (!string.Equals(code, value, StringComparison.Ordinal))
                {
                    // Both branches store exactly what was passed. A null assignment clears the
                    // code to null and does not turn it into an empty string.
                    if (value != null)
                    {
                        code = value;
                    }
                    else
                    {
                        code = null;
                    }
                        
                    // The notification comes after the store, so a handler that reads Code
                    // straight away already sees the new value.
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
                // Clearing the folder text from "" to null is a change under this comparison and
                // notifies, even though both look blank on screen.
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
                // Equality here is by ticks alone. If the stored stamp has Kind Unspecified and
                // the new one has the same ticks with Kind Local, Equals returns true, the old
                // value with its Kind is kept, and nothing is reported.
                if (!value.Equals(modifiedOnLocalTime))
                {
                    modifiedOnLocalTime = value;
                        
                    this.OnPropertyChanged(OverviewPropertyKeys.ModifiedOnLocalTime);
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
                        
                    // Like the other string setters, a repeated assignment of the same debug text
                    // is ignored and triggers no notification.
                    this.OnPropertyChanged(OverviewPropertyKeys.DebugValue);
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
                        
                    // Changes to the creator name report under CreatedByUserName only. Listeners
                    // that also show ModifiedByUserName are not told about it.
                    this.OnPropertyChanged(OverviewPropertyKeys.CreatedByUserName);
                }
            }
        }
        public DateTime CreatedOnLocalTime
        {
            get { return this.createdOnLocalTime; }
            set
            {
                // A new object starts with DateTime.MinValue here, so setting DateTime.MinValue
                // first produces no notification. Any other stamp is stored and reported.
                if (!value.Equals(createdOnLocalTime))
                {
                    createdOnLocalTime = value;
                        
                    this.OnPropertyChanged(OverviewPropertyKeys.CreatedOnLocalTime);
                }
            }
        }
        #endregion Common Attributes
    }
}
