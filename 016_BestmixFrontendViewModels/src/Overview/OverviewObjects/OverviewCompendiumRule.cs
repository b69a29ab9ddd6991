/*
 * Carries one compendium rule's overview row: the shared code, description and folder text, three
 * classification strings, and who created or last changed it and when. Every property follows one
 * pattern. The setter compares the new value with the backing field and returns if they are equal;
 * otherwise it assigns the field and passes the key from OverviewPropertyNames to
 * NotifyOfPropertyChange, so bound views refresh only on real changes.
 */
using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects
{
    public class OverviewCompendiumRule : OverviewObject
    {
        #region Private Fields

        string code;
        string description;
        string extendedDescription;
        string folderDisplayValue;
        /// <summary>
        /// The three classification values are plain strings, so their setters compare them
        /// ordinally like the text fields, and no lookup or check of allowed values happens here.
        /// </summary>
        string animalSpecies;
        string useLevel;
        string feedType;

        string modifiedByUserName;
        System.DateTime modifiedOnLocalTime;
        string createdByUserName;
        System.DateTime createdOnLocalTime;
        string debugValue;
        #endregion

        #region Properties
        public string Code
        {
            get { return code; }
            set
            {
                // Equal values, including two nulls, return before anything is stored, so
                // assigning the same code again raises no notification. Ordinal comparison treats
                // "a" and "A" as different, so a case-only change does notify.
                if (string.Equals(code, value, System.StringComparison.Ordinal)) { return; }
                // Assignment comes first and notification second, so handlers that read Code see
                // the new text.
                code = value; this.NotifyOfPropertyChange(OverviewPropertyNames.Code);
            }
        }
        public string Description
        {
            get { return description; }
            set
            {
                if (string.Equals(description, value, System.StringComparison.Ordinal)) { return; }
                description = value; this.NotifyOfPropertyChange(OverviewPropertyNames.Description);
            }
        }
        public string ExtendedDescription
        {
            get { return extendedDescription; }
            set
            {
                if (string.Equals(extendedDescription, value, System.StringComparison.Ordinal)) { return; }
                extendedDescription = value; this.NotifyOfPropertyChange(OverviewPropertyNames.ExtendedDescription);
            }
        }
        public string FolderDisplayValue
        {
            get { return folderDisplayValue; }
            set
            {
                if (string.Equals(folderDisplayValue, value, System.StringComparison.Ordinal)) { return; }
                folderDisplayValue = value; this.NotifyOfPropertyChange(OverviewPropertyNames.FolderDisplayValue);
            }
        }
        /// <summary>
        /// This compact form behaves exactly like Code's setter: it compares ordinally, returns
        /// early on a match, then stores the value and notifies with the AnimalSpecies key.
        /// </summary>
        public string AnimalSpecies { get => animalSpecies; set { 
            if(string.Equals(animalSpecies, value, System.StringComparison.Ordinal)) { return; }
            animalSpecies = value; this.NotifyOfPropertyChange(OverviewPropertyNames.AnimalSpecies); 
            } }
        public string UseLevel { get => useLevel; set { 
            if(string.Equals(useLevel, value, System.StringComparison.Ordinal)) { return; }
            useLevel = value; this.NotifyOfPropertyChange(OverviewPropertyNames.UseLevel); 
        } }
        public string FeedType { get => feedType; set { 
            if(string.Equals(feedType, value, System.StringComparison.Ordinal)) { return; }
            feedType = value; this.NotifyOfPropertyChange(OverviewPropertyNames.FeedType); 
        } }
        public string ModifiedByUserName { get => modifiedByUserName; set { 
            if(string.Equals(modifiedByUserName, value, System.StringComparison.Ordinal)) { return; }
            modifiedByUserName = value; this.NotifyOfPropertyChange(OverviewPropertyNames.ModifiedByUserName); 
        } }
        public System.DateTime ModifiedOnLocalTime { get => modifiedOnLocalTime; set { 
            // DateTime.Equals looks only at ticks. A time with equal ticks but another Kind
            // returns early, and the stored value with its original Kind is kept.
            if(System.DateTime.Equals(modifiedOnLocalTime, value)) { return; }
            modifiedOnLocalTime = value; this.NotifyOfPropertyChange(OverviewPropertyNames.ModifiedOnLocalTime); 
        } }
        public string CreatedByUserName { get => createdByUserName; set { 
            if(string.Equals(createdByUserName, value, System.StringComparison.Ordinal)) { return; }
            createdByUserName = value; this.NotifyOfPropertyChange(OverviewPropertyNames.CreatedByUserName); 
        } }
        public System.DateTime CreatedOnLocalTime { get => createdOnLocalTime; set { 
            if(System.DateTime.Equals(createdOnLocalTime, value)) { return; }
            createdOnLocalTime = value; this.NotifyOfPropertyChange(OverviewPropertyNames.CreatedOnLocalTime); 
        } }
        public string DebugValue { get => debugValue; set { 
            // Like every other property here, DebugValue notifies through the shared key set, so a
            // view bound to it refreshes whenever its text changes.
            if(string.Equals(debugValue, value, System.StringComparison.Ordinal)) { return; }
            debugValue = value; this.NotifyOfPropertyChange(OverviewPropertyNames.DebugValue); 
        } }
        #endregion
    }
}
