/*
 * Holds one multiblend recipe's overview row, derived from OverviewObject, as descriptive strings
 * plus created and modified stamps. Every setter compares the new value with its backing field,
 * returns early when equal, and otherwise stores it before calling NotifyOfPropertyChange with the
 * property's name. Strings are compared with ordinal string.Equals and the two timestamps with
 * Equals(object, object). No property depends on another, so each can be set in any order and none
 * is filled in automatically.
 */
using System;
using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects
{
    public class OverviewRecipeMultiblend: OverviewObject
    {
        #region Public Props

        public string? Code
        {
            get => code;
            set
            {
                // The static string.Equals is null-safe and ordinal. Null to null returns early,
                // but null to an empty string, or "abc" to "ABC", is treated as a change and
                // notifies.
                if (string.Equals(code, value))
                {
                    return ;
                }

                code = value;
                // Storing before notifying means a handler reading Code sees the value just
                // assigned. nameof keeps the passed name correct across renames.
                NotifyOfPropertyChange(nameof(Code));
            }
        }

        public string? Description
        {
            get => description;
            set
            {
                if (string.Equals(description, value))
                {
                    return ;
                }

                description = value;
                NotifyOfPropertyChange(nameof(Description));
            }
        }

        public string? ExtendedDescription
        {
            get => extendedDescription;
            set
            {
                if (string.Equals(extendedDescription, value))
                {
                    return ;
                }

                extendedDescription = value;
                NotifyOfPropertyChange(nameof(ExtendedDescription));
            }
        }

        public string? FolderDisplayValue
        {
            get => folderDisplayValue;
            set
            {
                if (string.Equals(folderDisplayValue, value))
                {
                    return ;
                }

                folderDisplayValue = value;
                NotifyOfPropertyChange(nameof(FolderDisplayValue));
            }
        }

        public string? CustomerDescriptionOrNoDescription
        {
            get => customerDescriptionOrNoDescription;
            set
            {
                if (string.Equals(customerDescriptionOrNoDescription, value))
                {
                    return ;
                }

                customerDescriptionOrNoDescription = value;
                NotifyOfPropertyChange(nameof(CustomerDescriptionOrNoDescription));
            }
        }

        public string? ReportCustomerDescriptionOrNoDescription
        {
            get => reportCustomerDescriptionOrNoDescription;
            set
            {
                if (string.Equals(reportCustomerDescriptionOrNoDescription, value))
                {
                    return ;
                }

                reportCustomerDescriptionOrNoDescription = value;
                NotifyOfPropertyChange(nameof(ReportCustomerDescriptionOrNoDescription));
            }
        }

        /// <summary>
        /// The setter keeps the given text as it is. No fallback is produced here when the
        /// description is empty or null.
        /// </summary>
        public string? RecipeProjectTemplateDescriptionOrNoDescription
        {
            get => recipeProjectTemplateDescriptionOrNoDescription;
            set
            {
                if (string.Equals(recipeProjectTemplateDescriptionOrNoDescription, value))
                {
                    return ;
                }

                recipeProjectTemplateDescriptionOrNoDescription = value;
                NotifyOfPropertyChange(nameof(RecipeProjectTemplateDescriptionOrNoDescription));
            }
        }

        public string? ProjectType
        {
            get => projectType;
            set
            {
                // ProjectType is kept as a string and compared ordinally, so "Blend" followed by
                // "blend" counts as a change and notifies.
                if (string.Equals(projectType, value))
                {
                    return ;
                }

                projectType = value;
                NotifyOfPropertyChange(nameof(ProjectType));
            }
        }

        public string ModifiedByUserName
        {
            get => modifiedByUserName;
            set
            {
                // Setting ModifiedByUserName does not touch ModifiedOnLocalTime. The name and the
                // time are independent and must each be assigned.
                if (string.Equals(modifiedByUserName, value))
                {
                    return ;
                }

                modifiedByUserName = value;
                NotifyOfPropertyChange(nameof(ModifiedByUserName));
            }
        }

        public DateTime ModifiedOnLocalTime
        {
            get => modifiedOnLocalTime;
            set
            {
                // Equals(object, object) compares the boxed DateTimes by ticks only. A value with
                // the same ticks but a different Kind returns early and is not stored, and a new
                // instance's DateTime.MinValue assigned again is also a no-op.
                if (Equals(modifiedOnLocalTime, value))
                {
                    return ;
                }

                modifiedOnLocalTime = value;
                NotifyOfPropertyChange(nameof(ModifiedOnLocalTime));
            }
        }

        public string CreatedByUserName
        {
            get => createdByUserName;
            set
            {
                if (string.Equals(createdByUserName, value))
                {
                    return ;
                }

                createdByUserName = value;
                NotifyOfPropertyChange(nameof(CreatedByUserName));
            }
        }

        public DateTime CreatedOnLocalTime
        {
            get => createdOnLocalTime;
            set
            {
                // This follows the same tick-only rule as ModifiedOnLocalTime. Only a different
                // instant notifies.
                if (Equals(createdOnLocalTime, value))
                {
                    return ;
                }

                createdOnLocalTime = value;
                NotifyOfPropertyChange(nameof(CreatedOnLocalTime));
            }
        }

        public string DebugValue
        {
            get => debugValue;
            set
            {
                if (string.Equals(debugValue, value))
                {
                    return ;
                }

                debugValue = value;
                NotifyOfPropertyChange(nameof(DebugValue));
            }
        }

        #endregion
        #region Private Fields

        /// <summary>
        /// Backing fields start at null or DateTime.MinValue. Writing them directly skips the
        /// equality guard and the notification, so changes go through the properties.
        /// </summary>
        private string? code;
        private string? description;
        private string? extendedDescription;
        private string? folderDisplayValue;
        private string? customerDescriptionOrNoDescription;
        private string? reportCustomerDescriptionOrNoDescription;
        private string? recipeProjectTemplateDescriptionOrNoDescription;
        private string? projectType;
        private string modifiedByUserName;
        private DateTime modifiedOnLocalTime;
        private string createdByUserName;
        private DateTime createdOnLocalTime;
        private string debugValue;

        #endregion
    }
}
