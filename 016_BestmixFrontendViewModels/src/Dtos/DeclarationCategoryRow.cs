/*
 * Wraps a DeclarationCategory as an editable row. Getters read from the entity; setters write back
 * to it, skip a value equal to the current one, and raise NotifyOfPropertyChange from the
 * OverwritableObject base for the changed property and each property computed from it. Description
 * and PluralDescription feed the plain-text values of the formatted-text interfaces, and Threshold
 * drives the two disabled flags. The entity is replaced only inside the class, and replacing it
 * announces every exposed property.
 */
using System.Text.Json.Serialization;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Utilities;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainInterfaces;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Frontend.ViewModels.Dtos;

public class DeclarationCategoryRow : OverwritableObject, IHasFormattedTextValue, IHasExtraFormattedTextValue
{
    /// <summary>
    /// The only state the row holds; no member copies values from it, so each getter shows the
    /// entity's current values.
    /// </summary>
    private DeclarationCategory _entity;

    public DeclarationCategory Entity
    {
        get => _entity;
        private set
        {
            // When the new entity equals the current one nothing is raised; otherwise each
            // property that reads from the entity is announced, with Entity itself last.
            if (Equals(_entity, value))
            {
                return;
            }

            _entity = value;
            NotifyOfPropertyChange(nameof(AlternativeSetOverlays));
            NotifyOfPropertyChange(nameof(IsDisabled));
            NotifyOfPropertyChange(nameof(IsThresholdNull));
            NotifyOfPropertyChange(nameof(Id));
            NotifyOfPropertyChange(nameof(Code));
            NotifyOfPropertyChange(nameof(Description));
            NotifyOfPropertyChange(nameof(DescriptionOrNoDescription));
            NotifyOfPropertyChange(nameof(UnformattedTextValue));
            NotifyOfPropertyChange(nameof(PluralDescription));
            NotifyOfPropertyChange(nameof(ExtraDescriptionOrNoDescription));
            NotifyOfPropertyChange(nameof(ExtraUnformattedTextValue));
            NotifyOfPropertyChange(nameof(Folder));
            NotifyOfPropertyChange(nameof(Type));
            NotifyOfPropertyChange(nameof(PrintValue));
            NotifyOfPropertyChange(nameof(IsRemove));
            NotifyOfPropertyChange(nameof(Threshold));
            NotifyOfPropertyChange(nameof(ActionForThresholdName));
            NotifyOfPropertyChange(nameof(ActionForThreshold));
            NotifyOfPropertyChange(nameof(FullAllergenHighlight));
            NotifyOfPropertyChange(nameof(Entity));
        }
    }

    public AlternativeSetOverlaysCollection AlternativeSetOverlays => Entity.AlternativeSetOverlays;

    public DeclarationCategoryRow(DeclarationCategory declarationCategory)
    {
        Entity = declarationCategory;
    }

    /// <summary>
    /// Both flags are true when the entity has no threshold. Threshold's setter raises events for
    /// them, so bindings to either one are refreshed when the threshold changes.
    /// </summary>
    public bool IsDisabled => !Entity.Threshold.HasValue;
    public bool IsThresholdNull => !Entity.Threshold.HasValue;

    public int Id => Entity.Id;

    public string Code => Entity.Code;

    public MultiLanguageText Description
    {
        get => Entity.Description;
        set
        {
            if (Description == value)
            {
                return;
            }

            Entity.Description = value;
            // Both derived text values are computed from Description's Text, so they are announced
            // with it for their bindings to refresh.
            NotifyOfPropertyChange(nameof(DescriptionOrNoDescription));
            NotifyOfPropertyChange(nameof(UnformattedTextValue));
            NotifyOfPropertyChange(nameof(Description));
        }
    }

    [JsonIgnore]
    public string DescriptionOrNoDescription => (Description?.Text).DescriptionOrNoDescription();

    [JsonIgnore]
    public string UnformattedTextValue => DescriptionOrNoDescription.WithoutCustomFormatTags();

    public MultiLanguageText PluralDescription
    {
        get => Entity.PluralDescription;
        set
        {
            if (PluralDescription == value)
            {
                return;
            }

            Entity.PluralDescription = value;
            // Mirrors the Description setter for the plural text, which backs the Extra values of
            // the extra-text interface.
            NotifyOfPropertyChange(nameof(ExtraDescriptionOrNoDescription));
            NotifyOfPropertyChange(nameof(ExtraUnformattedTextValue));
            NotifyOfPropertyChange(nameof(PluralDescription));
        }
    }

    [JsonIgnore]
    public string ExtraDescriptionOrNoDescription => (PluralDescription?.Text).DescriptionOrNoDescription();

    [JsonIgnore]
    public string ExtraUnformattedTextValue => ExtraDescriptionOrNoDescription.WithoutCustomFormatTags();

    /// <summary>
    /// A category without a folder shows null here; Type below looks up the enum member by the
    /// stored TypeName on every read.
    /// </summary>
    public string Folder => Entity.Folder?.DisplayValue;
    public string Type => NorrorelEnum.GetByName<DeclarationCategoryType>(Entity.TypeName).DisplayValue;

    public bool PrintValue
    {
        get => Entity.PrintValue;
        set
        {
            if (PrintValue == value)
            {
                return;
            }

            Entity.PrintValue = value;
            NotifyOfPropertyChange(nameof(PrintValue));
        }
    }

    public bool IsRemove
    {
        get => Entity.Remove;
        set
        {
            if (IsRemove == value)
            {
                return;
            }

            Entity.Remove = value;
            NotifyOfPropertyChange(nameof(IsRemove));
        }
    }

    public double? Threshold
    {
        get => Entity.Threshold;
        set
        {
            // Nullable comparison: null equals null, while null against a number is unequal, so
            // both setting and clearing a threshold raise events.
            if (Threshold == value)
            {
                return;
            }

            Entity.Threshold = value;
            // The flags depend only on whether a threshold exists, so going from 5.0 to null makes
            // both true.
            NotifyOfPropertyChange(nameof(IsDisabled));
            NotifyOfPropertyChange(nameof(IsThresholdNull));
            NotifyOfPropertyChange(nameof(Threshold));
        }
    }

    public string ActionForThresholdName
    {
        get => Entity.ActionForThresholdName;
        set
        {
            // The static string.Equals compares ordinally and treats two nulls as equal.
            if (string.Equals(ActionForThresholdName, value))
            {
                return;
            }

            Entity.ActionForThresholdName = value;
            NotifyOfPropertyChange(nameof(ActionForThresholdName));
        }
    }

    public DeclarationCategoryActionForThreshold ActionForThreshold
    {
        get => Entity.ActionForThreshold;
        set
        {
            // The static object.Equals handles a null on either side before using the type's own
            // Equals.
            if (Equals(ActionForThreshold, value))
            {
                return;
            }

            Entity.ActionForThreshold = value;
            NotifyOfPropertyChange(nameof(ActionForThreshold));
        }
    }

    public bool FullAllergenHighlight
    {
        get => Entity.FullAllergenHighlight;
        set
        {
            if (FullAllergenHighlight == value)
            {
                return;
            }

            Entity.FullAllergenHighlight = value;
            NotifyOfPropertyChange(nameof(FullAllergenHighlight));
        }
    }
}
