/*
 * Carries the overview values for one recipe project as twelve independent properties on top of
 * OverviewObject. Reads return the backing field directly. Writes go through a guard that skips
 * unchanged values (ordinal comparison for strings, DateTime.Equals for the two time stamps), then
 * assign the field and report the change through the inherited OnPropertyChanged. The names passed
 * to it come from the shared OverviewPropertyNames keys, so a key such as Code is the same one the
 * other overview classes raise for their own Code property.
 */
using System;

using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

public class OverviewRecipeProject : OverviewObject
{
    /// <summary>
    /// All twelve fields are private and written only by their matching setter; strings begin as
    /// null and the two DateTime fields as default(DateTime) until something assigns them.
    /// </summary>
    private string code;
    private string description;
    private string extendedDescription;
    private string folderDisplayValue;
    private string customerDescriptionOrNoDescription;
    private string reportCustomerDescriptionOrNoDescription;
    private string recipeProjectTemplateDescriptionOrNoDescription;
    private string modifiedByUserName;
    private DateTime modifiedOnLocalTime;
    private string createdByUserName;
    private DateTime createdOnLocalTime;
    private string debugValue;
    public string Code
    {
        get
        {
            return code;
        }
        set
        {
            // Assigning null to a property that already holds text counts as a change and notifies
            // once; assigning null again then matches and is skipped.
            if (string.Equals(code, value, StringComparison.Ordinal))
            {
                return;
            }
            code = value;
            // Each setter raises only its own key; no dependent property is notified, because
            // every setter touches a single field.
            OnPropertyChanged(OverviewPropertyNames.Code);
        }
    }

    public string Description
    {
        get
        {
            return description;
        }
        set
        {
            if (string.Equals(description, value, StringComparison.Ordinal))
            {
                return;
            }
            description = value;
            OnPropertyChanged(OverviewPropertyNames.Description);
        }
    }

    public string ExtendedDescription
    {
        get
        {
            return extendedDescription;
        }
        set
        {
            if (string.Equals(extendedDescription, value, StringComparison.Ordinal))
            {
                return;
            }
            extendedDescription = value;
            OnPropertyChanged(OverviewPropertyNames.ExtendedDescription);
        }
    }

    public string FolderDisplayValue
    {
        get
        {
            return folderDisplayValue;
        }
        set
        {
            if (string.Equals(folderDisplayValue, value, StringComparison.Ordinal))
            {
                return;
            }
            folderDisplayValue = value;
            OnPropertyChanged(OverviewPropertyNames.FolderDisplayValue);
        }
    }

    public string CustomerDescriptionOrNoDescription
    {
        get
        {
            return customerDescriptionOrNoDescription;
        }
        set
        {
            // The string is stored exactly as supplied; this class derives nothing from other
            // fields and does no trimming or substitution before comparing.
            if (string.Equals(customerDescriptionOrNoDescription, value, StringComparison.Ordinal))
            {
                return;
            }
            customerDescriptionOrNoDescription = value;
            OnPropertyChanged(OverviewPropertyNames.CustomerDescriptionOrNoDescription);
        }
    }

    public string ReportCustomerDescriptionOrNoDescription
    {
        get
        {
            return reportCustomerDescriptionOrNoDescription;
        }
        set
        {
            if (string.Equals(reportCustomerDescriptionOrNoDescription, value, StringComparison.Ordinal))
            {
                return;
            }
            reportCustomerDescriptionOrNoDescription = value;
            OnPropertyChanged(OverviewPropertyNames.ReportCustomerDescriptionOrNoDescription);
        }
    }

    public string RecipeProjectTemplateDescriptionOrNoDescription
    {
        get
        {
            return recipeProjectTemplateDescriptionOrNoDescription;
        }
        set
        {
            if (string.Equals(recipeProjectTemplateDescriptionOrNoDescription, value, StringComparison.Ordinal))
            {
                return;
            }
            recipeProjectTemplateDescriptionOrNoDescription = value;
            OnPropertyChanged(OverviewPropertyNames.RecipeProjectTemplateDescriptionOrNoDescription);
        }
    }

    public string ModifiedByUserName
    {
        get
        {
            return modifiedByUserName;
        }
        set
        {
            if (string.Equals(modifiedByUserName, value, StringComparison.Ordinal))
            {
                return;
            }
            modifiedByUserName = value;
            OnPropertyChanged(OverviewPropertyNames.ModifiedByUserName);
        }
    }

    public DateTime ModifiedOnLocalTime
    {
        get
        {
            return modifiedOnLocalTime;
        }
        set
        {
            // Equality here ignores Kind. For example, a Utc value and a Local value with
            // identical ticks are treated as unchanged, so no notification is raised and the
            // stored Kind stays as it was.
            if (DateTime.Equals(modifiedOnLocalTime, value))
            {
                return;
            }
            modifiedOnLocalTime = value;
            OnPropertyChanged(OverviewPropertyNames.ModifiedOnLocalTime);
        }
    }

    public string CreatedByUserName
    {
        get
        {
            return createdByUserName;
        }
        set
        {
            if (string.Equals(createdByUserName, value, StringComparison.Ordinal))
            {
                return;
            }
            createdByUserName = value;
            OnPropertyChanged(OverviewPropertyNames.CreatedByUserName);
        }
    }

    public DateTime CreatedOnLocalTime
    {
        get
        {
            return createdOnLocalTime;
        }
        set
        {
            if (DateTime.Equals(createdOnLocalTime, value))
            {
                return;
            }
            createdOnLocalTime = value;
            OnPropertyChanged(OverviewPropertyNames.CreatedOnLocalTime);
        }
    }

    public string DebugValue
    {
        get
        {
            return debugValue;
        }
        set
        {
            // This follows the same guard-then-assign-then-notify order as every other setter, so
            // re-assigning the identical string from a handler returns immediately instead of
            // notifying again.
            if (string.Equals(debugValue, value, StringComparison.Ordinal))
            {
                return;
            }
            debugValue = value;
            OnPropertyChanged(OverviewPropertyNames.DebugValue);
        }
    }
}
