/*
 * Stores eight values for display, six strings and two DateTime stamps, on top of OverviewObject,
 * and reports each change through the inherited OnPropertyChanged. Every setter compares the
 * incoming value with its private backing field, writes the field only when they differ, and then
 * passes that property's entry from OverviewPropertyKeys to OnPropertyChanged. An assignment that
 * compares equal changes nothing and reports nothing. The properties share no state and need no
 * call order, so a caller can fill them in any sequence.
 */
using System;
using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects
{    
	public class OverviewProductCommunication: OverviewObject
    {
		#region Internal Variables

        private string productDescriptionOrNoDescription;
        private string communicationRouteDescriptionOrNoDescription;
        private string status;
        private string modifiedByUserName;
        private DateTime modifiedOnLocalTime;
        private string debugValue;
        private string createdByUserName;
        private DateTime createdOnLocalTime;

        #endregion Internal Variables

		#region Common Attributes

        public string ProductDescriptionOrNoDescription
        {
            get { return this.productDescriptionOrNoDescription; }
            set
            {
                // The comparison is ordinal, so a change of case alone counts as a change: stored
                // "Ready" and incoming "READY" differ, so the field is updated and a notification
                // follows. Two nulls compare equal and are skipped, while null against an empty
                // string differs and does notify.
                if (!string.Equals(productDescriptionOrNoDescription, value, StringComparison.Ordinal))
                {
                    // Either branch leaves the field equal to the incoming value, so null stays
                    // null and is never replaced by an empty string.
                    if (value != null)
                    {
                        productDescriptionOrNoDescription = value;
                    }
                    else
                    {
                        productDescriptionOrNoDescription = null;
                    }
                        
                    // The field is written before this call, so anything that reacts to the
                    // notification reads the new text through the getter.
                    this.OnPropertyChanged(OverviewPropertyKeys.ProductDescriptionOrNoDescription);
                }
            }
        }
        public string CommunicationRouteDescriptionOrNoDescription
        {
            get { return this.communicationRouteDescriptionOrNoDescription; }
            set
            {
                if (!string.Equals(communicationRouteDescriptionOrNoDescription, value, StringComparison.Ordinal))
                {
                    if (value != null)
                    {
                        communicationRouteDescriptionOrNoDescription = value;
                    }
                    else
                    {
                        communicationRouteDescriptionOrNoDescription = null;
                    }
                        
                    // Each property reports under its own key, so changing the route text does not
                    // report ProductDescriptionOrNoDescription or Status.
                    this.OnPropertyChanged(OverviewPropertyKeys.CommunicationRouteDescriptionOrNoDescription);
                }
            }
        }
        public string Status
        {
            get { return this.status; }
            set
            {
                if (!string.Equals(status, value, StringComparison.Ordinal))
                {
                    if (value != null)
                    {
                        status = value;
                    }
                    else
                    {
                        status = null;
                    }
                        
                    this.OnPropertyChanged(OverviewPropertyKeys.Status);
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
                // DateTime.Equals compares ticks only and ignores Kind. Assigning the same instant
                // marked Utc instead of Local therefore counts as no change: the stored value
                // keeps its old Kind and no notification is sent.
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
                        
                    // Assigning the text that is already stored returns without calling
                    // OnPropertyChanged, so repeated refreshes with unchanged data stay silent.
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
                        
                    this.OnPropertyChanged(OverviewPropertyKeys.CreatedByUserName);
                }
            }
        }
        public DateTime CreatedOnLocalTime
        {
            get { return this.createdOnLocalTime; }
            set
            {
                // The backing field starts at DateTime.MinValue, so assigning DateTime.MinValue to
                // a fresh object reports nothing, while any other stamp notifies on first
                // assignment.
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
