/*
 * Carries one recipe's overview row, derived from OverviewObject, as strings, nullable dates and
 * numbers, two NorrorelImage values, a version number and an active flag. Each setter follows one
 * pattern: compare the new value with the backing field, return if equal, else store it and then
 * call NotifyOfPropertyChange with nameof the property. The comparison depends on the type:
 * ordinal string.Equals for text, == for int and bool, and the boxing Equals(object, object) for
 * dates, doubles and images. No setter reads or writes another property's field, so related values
 * such as the composition state trio must each be assigned by the caller.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects
{
    public class OverviewRecipe: OverviewObject
    {
        #region Public Props

        public string? Code
        {
            get => code;
            set
            {
                // string.Equals here is ordinal and null-safe. Null to null returns early, while
                // null to an empty string, or a change in letter case only, notifies.
                if (string.Equals(code, value))
                {
                    return ;
                }

                code = value;
                // The field is assigned before NotifyOfPropertyChange, so a handler that reads
                // Code back gets the new value, not the old one.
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

        /// <summary>
        /// The setter stores whatever text it is given. Nothing here substitutes a fallback when a
        /// description is missing, so the caller supplies the final display string.
        /// </summary>
        public string? SiteDescriptionOrNoDescription
        {
            get => siteDescriptionOrNoDescription;
            set
            {
                if (string.Equals(siteDescriptionOrNoDescription, value))
                {
                    return ;
                }

                siteDescriptionOrNoDescription = value;
                NotifyOfPropertyChange(nameof(SiteDescriptionOrNoDescription));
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

        public string? DomainSubTypeShort
        {
            get => domainSubTypeShort;
            set
            {
                if (string.Equals(domainSubTypeShort, value))
                {
                    return ;
                }

                domainSubTypeShort = value;
                NotifyOfPropertyChange(nameof(DomainSubTypeShort));
            }
        }

        public int Version
        {
            get => version;
            set
            {
                // Version is compared with ==. A new instance holds 0, so assigning 0 first
                // returns early without notifying, while any other number, such as 3, is stored
                // and announced.
                if (version == value)
                {
                    return ;
                }

                version = value;
                NotifyOfPropertyChange(nameof(Version));
            }
        }

        public string? AnimalTypeDescriptionOrNoDescription
        {
            get => animalTypeDescriptionOrNoDescription;
            set
            {
                if (string.Equals(animalTypeDescriptionOrNoDescription, value))
                {
                    return ;
                }

                animalTypeDescriptionOrNoDescription = value;
                NotifyOfPropertyChange(nameof(AnimalTypeDescriptionOrNoDescription));
            }
        }

        public string? PushPullFrameworkDescriptionOrNoDescription
        {
            get => pushPullFrameworkDescriptionOrNoDescription;
            set
            {
                if (string.Equals(pushPullFrameworkDescriptionOrNoDescription, value))
                {
                    return ;
                }

                pushPullFrameworkDescriptionOrNoDescription = value;
                NotifyOfPropertyChange(nameof(PushPullFrameworkDescriptionOrNoDescription));
            }
        }

        public string? StatusDescriptionOrNoDescription
        {
            get => statusDescriptionOrNoDescription;
            set
            {
                if (string.Equals(statusDescriptionOrNoDescription, value))
                {
                    return ;
                }

                statusDescriptionOrNoDescription = value;
                NotifyOfPropertyChange(nameof(StatusDescriptionOrNoDescription));
            }
        }

        public string? RecipeTemplateDescriptionOrNoDescription
        {
            get => recipeTemplateDescriptionOrNoDescription;
            set
            {
                if (string.Equals(recipeTemplateDescriptionOrNoDescription, value))
                {
                    return ;
                }

                recipeTemplateDescriptionOrNoDescription = value;
                NotifyOfPropertyChange(nameof(RecipeTemplateDescriptionOrNoDescription));
            }
        }

        /// <summary>
        /// This has its own field and is not derived from CustomerDescriptionOrNoDescription, so
        /// both have to be assigned.
        /// </summary>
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
        /// Token, name and image are three independent properties. Setting one neither updates nor
        /// clears the others, so changing the composition state means assigning each of them.
        /// </summary>
        public string? CompositionStateToken
        {
            get => compositionStateToken;
            set
            {
                if (string.Equals(compositionStateToken, value))
                {
                    return ;
                }

                compositionStateToken = value;
                NotifyOfPropertyChange(nameof(CompositionStateToken));
            }
        }

        public string? CompositionStateName
        {
            get => compositionStateName;
            set
            {
                if (string.Equals(compositionStateName, value))
                {
                    return ;
                }

                compositionStateName = value;
                NotifyOfPropertyChange(nameof(CompositionStateName));
            }
        }

        /// <summary>
        /// Equals on NorrorelImage falls back to that type's own equality. If it compares by
        /// reference, a new instance with the same content still counts as a change and notifies.
        /// </summary>
        public NorrorelImage CompositionStateImage
        {
            get => compositionStateImage;
            set
            {
                if (Equals(compositionStateImage, value))
                {
                    return ;
                }

                compositionStateImage = value;
                NotifyOfPropertyChange(nameof(CompositionStateImage));
            }
        }

        /// <summary>
        /// The Inc token, name and image mirror the three CompositionState properties with their
        /// own fields. This class never keeps the two sets in step.
        /// </summary>
        public string? CompositionStateIncToken
        {
            get => compositionStateIncToken;
            set
            {
                if (string.Equals(compositionStateIncToken, value))
                {
                    return ;
                }

                compositionStateIncToken = value;
                NotifyOfPropertyChange(nameof(CompositionStateIncToken));
            }
        }

        public string? CompositionStateIncName
        {
            get => compositionStateIncName;
            set
            {
                if (string.Equals(compositionStateIncName, value))
                {
                    return ;
                }

                compositionStateIncName = value;
                NotifyOfPropertyChange(nameof(CompositionStateIncName));
            }
        }

        public NorrorelImage CompositionStateIncImage
        {
            get => compositionStateIncImage;
            set
            {
                // This uses the same Equals fallback as CompositionStateImage. Two null images
                // match and return early, and a non-null image compared with null always notifies.
                if (Equals(compositionStateIncImage, value))
                {
                    return ;
                }

                compositionStateIncImage = value;
                NotifyOfPropertyChange(nameof(CompositionStateIncImage));
            }
        }

        public DateTime? ValidFromLocal
        {
            get => validFromLocal;
            set
            {
                // Equals(object, object) on DateTime? boxes a null to a null reference. Null to
                // null returns early, null to any date counts as a change, and two dates compare
                // by ticks, ignoring Kind.
                if (Equals(validFromLocal, value))
                {
                    return ;
                }

                validFromLocal = value;
                NotifyOfPropertyChange(nameof(ValidFromLocal));
            }
        }

        public DateTime? ValidTillLocal
        {
            get => validTillLocal;
            set
            {
                // ValidFromLocal and ValidTillLocal are set independently. No check here keeps
                // ValidTillLocal after ValidFromLocal, and either one may stay null.
                if (Equals(validTillLocal, value))
                {
                    return ;
                }

                validTillLocal = value;
                NotifyOfPropertyChange(nameof(ValidTillLocal));
            }
        }

        public string ModifiedByUserName
        {
            get => modifiedByUserName;
            set
            {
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
                // A new instance holds DateTime.MinValue here, and assigning it again does
                // nothing. Because only ticks are compared, re-sending the same instant tagged as
                // Utc also does nothing.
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
                if (Equals(createdOnLocalTime, value))
                {
                    return ;
                }

                createdOnLocalTime = value;
                NotifyOfPropertyChange(nameof(CreatedOnLocalTime));
            }
        }

        public string? ArticleCode
        {
            get => articleCode;
            set
            {
                // ArticleCode and ArticleDescription are stored separately and nothing pairs them.
                // Setting a new code leaves the old description in place until that is assigned
                // too.
                if (string.Equals(articleCode, value))
                {
                    return ;
                }

                articleCode = value;
                NotifyOfPropertyChange(nameof(ArticleCode));
            }
        }

        public string? ArticleDescription
        {
            get => articleDescription;
            set
            {
                if (string.Equals(articleDescription, value))
                {
                    return ;
                }

                articleDescription = value;
                NotifyOfPropertyChange(nameof(ArticleDescription));
            }
        }

        public string? DebugValue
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

        public double? EvaporationValue
        {
            get => evaporationValue;
            set
            {
                // Boxed Double.Equals treats NaN as equal to NaN and 0.0 as equal to -0.0.
                // Assigning double.NaN over NaN, or -0.0 over 0.0, therefore returns early, and
                // null to null also matches.
                if (Equals(evaporationValue, value))
                {
                    return ;
                }

                evaporationValue = value;
                NotifyOfPropertyChange(nameof(EvaporationValue));
            }
        }

        public double? InclusionRateForOverview
        {
            get => inclusionRateForOverview;
            set
            {
                // This uses the same boxed comparison as EvaporationValue. 0.1 + 0.2 is stored as
                // a different double from 0.3, so a recomputed rate that differs only in its last
                // bit still notifies.
                if (Equals(inclusionRateForOverview, value))
                {
                    return ;
                }

                inclusionRateForOverview = value;
                NotifyOfPropertyChange(nameof(InclusionRateForOverview));
            }
        }

        public bool ActiveVersion
        {
            get => activeVersion;
            set
            {
                // A new instance starts with false, so assigning false first raises nothing. Only
                // a flip to true, or back, notifies.
                if (activeVersion == value)
                {
                    return ;
                }

                activeVersion = value;
                NotifyOfPropertyChange(nameof(ActiveVersion));
            }
        }

        public string? VersionInformation
        {
            get => versionInformation;
            set
            {
                // VersionInformation is an independent string. Changing Version does not refresh
                // it, so callers update both.
                if (string.Equals(versionInformation, value))
                {
                    return ;
                }

                versionInformation = value;
                NotifyOfPropertyChange(nameof(VersionInformation));
            }
        }

        public double? ForecastValue
        {
            get => forecastValue;
            set
            {
                // This nullable double follows the same NaN, signed-zero and null rules as
                // EvaporationValue.
                if (Equals(forecastValue, value))
                {
                    return ;
                }

                forecastValue = value;
                NotifyOfPropertyChange(nameof(ForecastValue));
            }
        }

        #endregion
        #region Private Fields

        /// <summary>
        /// Backing fields start at null, 0, false or DateTime.MinValue. Assigning through a field
        /// directly bypasses the equality guard and NotifyOfPropertyChange, so writes go through
        /// the properties.
        /// </summary>
        private string? code;
        private string? description;
        private string? extendedDescription;
        private string? folderDisplayValue;
        private string? siteDescriptionOrNoDescription;
        private string? customerDescriptionOrNoDescription;
        private string? domainSubTypeShort;
        private int version;
        private string? animalTypeDescriptionOrNoDescription;
        private string? pushPullFrameworkDescriptionOrNoDescription;
        private string? statusDescriptionOrNoDescription;
        private string? recipeTemplateDescriptionOrNoDescription;
        private string? reportCustomerDescriptionOrNoDescription;
        private string? compositionStateToken;
        private string? compositionStateName;
        /// <summary>
        /// Both image fields start null. With the static Equals, assigning null to a new instance
        /// does nothing.
        /// </summary>
        private NorrorelImage compositionStateImage;
        private string? compositionStateIncToken;
        private string? compositionStateIncName;
        private NorrorelImage compositionStateIncImage;
        private DateTime? validFromLocal;
        private DateTime? validTillLocal;
        private string modifiedByUserName;
        private DateTime modifiedOnLocalTime;
        private string createdByUserName;
        private DateTime createdOnLocalTime;
        private string articleCode;
        private string articleDescription;
        private string debugValue;
        private double? evaporationValue;
        private double? inclusionRateForOverview;
        private bool activeVersion;
        private string versionInformation;
        private double? forecastValue;

        #endregion
    }
}
