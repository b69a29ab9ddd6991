/*
 * Fluent builder for optional grid settings of the selection pickers. Each With method sets one
 * property and returns the same instance so calls can chain, and consumers read the results
 * through properties with private setters. Header filters are kept as token names, not as the
 * tokens themselves.
 */
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.UserSettings.Controls;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;

namespace Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;

public class SelectGridOptions
{
    /// <summary>
    /// Null means no restriction was set; the header methods replace any earlier list rather than
    /// merging with it.
    /// </summary>
    public IReadOnlyCollection<string> OnlyHeaders { get; private set; }

    public IReadOnlyCollection<string> ExcludeHeaders { get; private set; }

    public IReadOnlyCollection<(NorrorelGridField, int)> ExtraGridFields { get; private set; }

    public IControlUserSetting CustomUserSetting { get; private set; }

    public SelectGridOptions WithOnlyHeaders(params NorrorelTranslateToken[] headers)
    {
        // Calling with no arguments yields an empty list, while passing an explicit null array
        // leaves the property null.
        OnlyHeaders = headers?.Select(x => x.Name).ToList();

        return this;
    }

    public SelectGridOptions WithExcludeHeaders(params NorrorelTranslateToken[] headers)
    {
        ExcludeHeaders = headers?.Select(x => x.Name).ToList();
        return this;
    }

    /// <summary>
    /// Writes the same property as WithExcludeHeaders, so whichever of the two runs last wins.
    /// </summary>
    public SelectGridOptions WithExcludeHeaderNames(params string[] headerNames)
    {
        ExcludeHeaders = headerNames?.ToList();
        return this;
    }

    public SelectGridOptions WithExtraGridFields(params (NorrorelGridField, int)[] gridFields)
    {
        ExtraGridFields = gridFields?.ToList();
        return this;
    }

    public SelectGridOptions WithUserSettings(ControlUserSetting userSetting)
    {
        // Unlike the other methods, the first non-null setting is kept and later ones are ignored;
        // passing null first leaves the slot open for a later call.
        if (CustomUserSetting != null)
        {
            //Only one userSetting (per selection control) supported for now.
            return this;
        }

        CustomUserSetting = userSetting;
        return this;
    }

    /// <summary>
    /// Only show headers "Code", "Description", "ExtendedDescription".
    /// </summary>
    public SelectGridOptions WithOnlyCodeAndDescriptionHeaders()
    {
        // Replaces any list set by WithOnlyHeaders and leaves ExcludeHeaders untouched.
        OnlyHeaders =
            [
                NorrorelTranslateToken.Field_Code.Name,
                NorrorelTranslateToken.Field_Description.Name,
                NorrorelTranslateToken.Field_ExtendedDescription.Name
            ];

        return this;
    }

    /// <summary>
    /// Only show headers "Code", "Description", "ExtendedDescription", and "Sequence".
    /// </summary>
    public SelectGridOptions WithOnlyCodeAndDescriptionAndSequenceHeaders()
    {
        OnlyHeaders =
            [
                NorrorelTranslateToken.Field_Code.Name,
                NorrorelTranslateToken.Field_Description.Name,
                NorrorelTranslateToken.Field_ExtendedDescription.Name,
                NorrorelTranslateToken.Field_Sequence.Name
            ];

        return this;
    }
}
