/*
 * Attributes that tag classes and fields with form, grid and tab settings, plus types that change
 * a form field setting at run time. FormFieldSettingAttribute holds a mandatory setting and
 * availability settings for new and edit forms. OverridableFormFieldSettingAttribute keeps its
 * constructor values as a base and lets settable override values replace them until
 * RestoreBaseValues is called. RuntimeFieldOverrideDefinition turns an existing setting into a new
 * RuntimeFormFieldSettingOverrideAttribute, replacing only the settings it was given and copying
 * the rest.
 */
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;

namespace Bestmix.Domain.Attributes;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Field)]
public class DomainOnlyConfigurationComposedTypeAttribute : Attribute
{
}

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Field, AllowMultiple = true)]
public class FormFieldSettingAttribute : Attribute
{
    /// <summary>
    /// The three settings have no setters, so they are fixed once constructed; any further field
    /// names come as trailing arguments.
    /// </summary>
    public FormFieldSettingAttribute(MandatorySetting mandatory, AvailabilitySetting availabilityForNew, AvailabilitySetting availabilityForEdit, params string[] alsoApplyCheckedForFieldNames)
    {
        Mandatory = mandatory;
        AvailabilityForNew = availabilityForNew;
        AvailabilityForEdit = availabilityForEdit;
        // A params array is empty, not null, when no names are passed, so the list is then empty;
        // it is null only if null is passed as the array.
        AlsoApplyCheckedForFieldNames = alsoApplyCheckedForFieldNames?.ToList();
    }

    /// <summary>
    /// The form that gives only the mandatory setting: availability for new and for edit is decided by it.
    /// </summary>
    public FormFieldSettingAttribute(MandatorySetting mandatory)
        : this(mandatory, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory)
    {
    }

    public virtual MandatorySetting Mandatory { get; }
    public virtual AvailabilitySetting AvailabilityForNew { get; }
    public virtual AvailabilitySetting AvailabilityForEdit { get; }

    /// <summary>
    /// Both start as true and can be set by named argument where the attribute is applied;
    /// RuntimeFormFieldSettingOverrideAttribute copies them onto the setting it builds.
    /// </summary>
    public bool DefaultAvailabilityForNew { get; set; } = true;
    public bool DefaultAvailabilityForEdit { get; set; } = true;
    public string DomainTypeName { get; set; }
    public string DomainSubTypeName { get; set; }
    public List<string> AlsoApplyCheckedForFieldNames { get; set; }
}

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Field, AllowMultiple = true)]
public class GridFieldConcentrateAttribute : Attribute
{
    public GridFieldConcentrateAttribute() { }
}

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Field, AllowMultiple = true)]
public class GridFieldSettingAttribute : Attribute
{
    public GridFieldSettingAttribute(string domainTypeName)
    {
        DomainTypeName = domainTypeName;
    }

    public string DomainTypeName { get; set; }
}

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Field, AllowMultiple = true)]
public class OverridableFormFieldSettingAttribute : FormFieldSettingAttribute
{
    /// <summary>
    /// The override values start equal to the base values, so nothing counts as overridden until an
    /// Override property is set to something different.
    /// </summary>
    public OverridableFormFieldSettingAttribute(MandatorySetting mandatory, AvailabilitySetting availabilityForNew, AvailabilitySetting availabilityForEdit, params string[] alsoApplyCheckedForFieldNames) : base(mandatory, availabilityForNew, availabilityForEdit, alsoApplyCheckedForFieldNames)
    {
        OverrideMandatory = mandatory;
        OverrideAvailabilityForNew = availabilityForNew;
        OverrideAvailabilityForEdit = availabilityForEdit;
    }

    /// <summary>
    /// The form that gives only the mandatory setting: availability for new and for edit is decided by it.
    /// </summary>
    public OverridableFormFieldSettingAttribute(MandatorySetting mandatory)
        : this(mandatory, AvailabilitySetting.DecidedByMandatory, AvailabilitySetting.DecidedByMandatory)
    {
    }

    /// <summary>
    /// Each getter returns the override only when it differs from the constructor value. Example:
    /// built with mandatory setting A, then OverrideMandatory set to B, Mandatory returns B; after
    /// RestoreBaseValues it returns A. Because the getters are virtual, code holding a
    /// FormFieldSettingAttribute reference also sees the overridden values.
    /// </summary>
    public override MandatorySetting Mandatory => MandatoryOverriden ? OverrideMandatory : base.Mandatory;
    public override AvailabilitySetting AvailabilityForNew => AvailabilityForNewOverriden ? OverrideAvailabilityForNew : base.AvailabilityForNew;
    public override AvailabilitySetting AvailabilityForEdit => AvailabilityForEditOverriden ? OverrideAvailabilityForEdit : base.AvailabilityForEdit;

    public MandatorySetting OverrideMandatory { get; set; }
    public AvailabilitySetting OverrideAvailabilityForNew { get; set; }
    public AvailabilitySetting OverrideAvailabilityForEdit { get; set; }

    /// <summary>
    /// base reads the value stored by the FormFieldSettingAttribute constructor rather than the
    /// overriding getter, so each flag compares against the original setting.
    /// </summary>
    private bool MandatoryOverriden => base.Mandatory != OverrideMandatory;
    private bool AvailabilityForNewOverriden => base.AvailabilityForNew != OverrideAvailabilityForNew;
    private bool AvailabilityForEditOverriden => base.AvailabilityForEdit != OverrideAvailabilityForEdit;

    /// <summary>
    /// Copying the base values back makes all three flags false, undoing every override at once.
    /// </summary>
    public void RestoreBaseValues()
    {
        OverrideMandatory = base.Mandatory;
        OverrideAvailabilityForNew = base.AvailabilityForNew;
        OverrideAvailabilityForEdit = base.AvailabilityForEdit;
    }
}

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Field, AllowMultiple = false)]
public class ParentTabAttribute : Attribute
{
    public ParentTabAttribute(string parentTabKeyName)
    {
        TabKeyName = parentTabKeyName;
    }

    public string TabKeyName { get; set; }
}

public sealed class RuntimeFieldOverrideDefinition
{
    public RuntimeFieldOverrideDefinition(BestmixFormFieldKey key, MandatorySetting? mandatory = null, AvailabilitySetting? visibleNew = null, AvailabilitySetting? visibleEdit = null)
    {
        Key = key;
        Mandatory = mandatory;
        VisibleNew = visibleNew;
        VisibleEdit = visibleEdit;
    }

    public BestmixFormFieldKey Key { get; }
    public MandatorySetting? Mandatory { get; }
    public AvailabilitySetting? VisibleNew { get; }
    public AvailabilitySetting? VisibleEdit { get; }

    /// <summary>
    /// A setting left null keeps the original's value, read through the virtual getters, so an
    /// overridable original passes on its overridden value. Example: with only Mandatory given, the
    /// result has the new mandatory setting and the original's availability for new and edit. The
    /// original is not changed.
    /// </summary>
    public FormFieldSettingAttribute Apply(FormFieldSettingAttribute original)
    {
        return new RuntimeFormFieldSettingOverrideAttribute(original, Mandatory ?? original.Mandatory, VisibleNew ?? original.AvailabilityForNew, VisibleEdit ?? original.AvailabilityForEdit);
    }
}

public class RuntimeFormFieldSettingOverrideAttribute : FormFieldSettingAttribute
{
    /// <summary>
    /// No field names go to the base constructor, so its empty list is then replaced by the base
    /// setting's list, and both attributes share that one list object.
    /// </summary>
    public RuntimeFormFieldSettingOverrideAttribute(FormFieldSettingAttribute baseSetting, MandatorySetting mandatory, AvailabilitySetting availabilityNew, AvailabilitySetting availabilityEdit) : base(mandatory, availabilityNew, availabilityEdit)
    {
        DomainTypeName = baseSetting.DomainTypeName;
        DomainSubTypeName = baseSetting.DomainSubTypeName;
        DefaultAvailabilityForNew = baseSetting.DefaultAvailabilityForNew;
        DefaultAvailabilityForEdit = baseSetting.DefaultAvailabilityForEdit;
        AlsoApplyCheckedForFieldNames = baseSetting.AlsoApplyCheckedForFieldNames;
    }
}

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Field, AllowMultiple = true)]
public class TabSettingAttribute : Attribute
{
    public TabSettingAttribute(string domainTypeName)
    {
        DomainTypeName = domainTypeName;
    }

    public string DomainTypeName { get; set; }
}
