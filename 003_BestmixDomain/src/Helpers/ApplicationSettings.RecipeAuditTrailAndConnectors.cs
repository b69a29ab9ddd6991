/*
 * Exposes recipe and production-order audit-trail switches, MySfr/MyAfz/MyCvb connector
 * credentials and cross-reference table ids as change-notifying properties over the key-based
 * settings store reached through Get. Each stored property reads its entry with Get(key) cast to
 * ITypedValue and falls back to false or null when no entry comes back. Its setter returns early
 * on an equal value, writes the entry's Value, then raises notifications. The derived read-only
 * properties (the Active flags, Configured checks and cross-reference list objects) are recomputed
 * on every read, so the setters of their inputs must notify them explicitly. The two connector
 * cross-reference selections are kept in fields rather than in the settings store.
 */
using System;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Domain.Helpers;

public partial class ApplicationSettings : OverwritableObjectWithListObjects, IHasFieldErrors
{
    /// <summary>
    /// This is the first of the recipe audit-trail flags. It and each of the other recipe flags
    /// below feed RecipeAuditTrailActive.
    /// </summary>
    public bool RecipeAuditTrailAnalysisValues
    {
        // The null-conditional plus ?? false means a missing entry and an entry whose Value is
        // null both read as false. A non-bool Value would fail the unboxing cast with
        // InvalidCastException.
        get => (bool?)((ITypedValue)Get(BestmixApplicationSettingKey.RecipeAuditTrailAnalysisValues))?.Value ?? false;
        // The setter dereferences the entry without the getter's null guard, so it needs Get to
        // return an entry for this key.
        set
        {
            // The comparison uses the getter's normalised result. With no stored value, assigning
            // false counts as equal, so nothing is written and no notification is raised.
            if (RecipeAuditTrailAnalysisValues == value)
            {
                return;
            }

            ((ITypedValue)Get(BestmixApplicationSettingKey.RecipeAuditTrailAnalysisValues)).Value = value;
            // The aggregate flags are notified before the property itself, because changing this
            // flag can flip RecipeAuditTrailActive and AuditTrailActive. Listeners bound to those
            // aggregates would otherwise keep a stale value.
            NotifyOfPropertyChange(nameof(RecipeAuditTrailActive));
            NotifyOfPropertyChange(nameof(AuditTrailActive));
            NotifyOfPropertyChange(nameof(RecipeAuditTrailAnalysisValues));
        }
    }

    /// <summary>
    /// A null id means no table is selected. Unlike the bool flags, the getter has no fallback, so
    /// a missing entry also reads as null.
    /// </summary>
    public int? RecipeAuditTrailNutrientSelectionTableId
    {
        // Unboxing a boxed int into int? succeeds, and a null Value gives null. A Value of any
        // other boxed numeric type, such as long, throws InvalidCastException.
        get => (int?)((ITypedValue)Get(BestmixApplicationSettingKey.RecipeAuditTrailNutrientSelectionTable))?.Value;
        set
        {
            // Nullable equality treats null == null as equal, while null and 0 differ. Clearing a
            // selection from 0 to null therefore writes and notifies.
            if (RecipeAuditTrailNutrientSelectionTableId == value)
            {
                return;
            }

            ((ITypedValue)Get(BestmixApplicationSettingKey.RecipeAuditTrailNutrientSelectionTable)).Value = value;
            // The list-object property is derived from the id, so it is notified first, letting
            // bindings re-resolve the table for the new id.
            NotifyOfPropertyChange(nameof(RecipeAuditTrailNutrientSelectionTable));
            NotifyOfPropertyChange(nameof(RecipeAuditTrailNutrientSelectionTableId));
        }
    }

    /// <summary>
    /// The table is resolved through GetListObject from the current id on every read. A changed id
    /// takes effect immediately, and only the notification in the id setter tells listeners to
    /// re-read.
    /// </summary>
    public ListNutrientSelectionTable RecipeAuditTrailNutrientSelectionTable => GetListObject<ListNutrientSelectionTable>(RecipeAuditTrailNutrientSelectionTableId, true);

    /// <summary>
    /// This flag follows the same read, compare, write and notify sequence as the other recipe
    /// flags, and it also feeds both aggregate flags.
    /// </summary>
    public bool RecipeAuditTrailNutrientConstraints
    {
        get => (bool?)((ITypedValue)Get(BestmixApplicationSettingKey.RecipeAuditTrailNutrientConstraints))?.Value ?? false;
        set
        {
            if (RecipeAuditTrailNutrientConstraints == value)
            {
                return;
            }

            ((ITypedValue)Get(BestmixApplicationSettingKey.RecipeAuditTrailNutrientConstraints)).Value = value;
            NotifyOfPropertyChange(nameof(RecipeAuditTrailActive));
            NotifyOfPropertyChange(nameof(AuditTrailActive));
            NotifyOfPropertyChange(nameof(RecipeAuditTrailNutrientConstraints));
        }
    }

    /// <summary>
    /// This flag and RecipeAuditTrailParameterSettings below use separate setting keys. Each can be
    /// switched independently, and either one alone makes RecipeAuditTrailActive true.
    /// </summary>
    public bool RecipeAuditTrailParameters
    {
        get => (bool?)((ITypedValue)Get(BestmixApplicationSettingKey.RecipeAuditTrailParameters))?.Value ?? false;
        set
        {
            if (RecipeAuditTrailParameters == value)
            {
                return;
            }

            ((ITypedValue)Get(BestmixApplicationSettingKey.RecipeAuditTrailParameters)).Value = value;
            NotifyOfPropertyChange(nameof(RecipeAuditTrailActive));
            NotifyOfPropertyChange(nameof(AuditTrailActive));
            NotifyOfPropertyChange(nameof(RecipeAuditTrailParameters));
        }
    }

    public bool RecipeAuditTrailParameterSettings
    {
        get => (bool?)((ITypedValue)Get(BestmixApplicationSettingKey.RecipeAuditTrailParameterSettings))?.Value ?? false;
        set
        {
            if (RecipeAuditTrailParameterSettings == value)
            {
                return;
            }

            ((ITypedValue)Get(BestmixApplicationSettingKey.RecipeAuditTrailParameterSettings)).Value = value;
            NotifyOfPropertyChange(nameof(RecipeAuditTrailActive));
            NotifyOfPropertyChange(nameof(AuditTrailActive));
            NotifyOfPropertyChange(nameof(RecipeAuditTrailParameterSettings));
        }
    }

    /// <summary>
    /// The allergen flag is another input to RecipeAuditTrailActive. Its getter defaults to false
    /// when the entry or its value is absent.
    /// </summary>
    public bool RecipeAuditTrailAllergens
    {
        get => (bool?)((ITypedValue)Get(BestmixApplicationSettingKey.RecipeAuditTrailAllergens))?.Value ?? false;
        set
        {
            if (RecipeAuditTrailAllergens == value)
            {
                return;
            }

            ((ITypedValue)Get(BestmixApplicationSettingKey.RecipeAuditTrailAllergens)).Value = value;
            NotifyOfPropertyChange(nameof(RecipeAuditTrailActive));
            NotifyOfPropertyChange(nameof(AuditTrailActive));
            NotifyOfPropertyChange(nameof(RecipeAuditTrailAllergens));
        }
    }

    /// <summary>
    /// The claims flag sits last in the OR chain of RecipeAuditTrailActive, but it notifies the
    /// aggregates in the same order as the other flags.
    /// </summary>
    public bool RecipeAuditTrailClaims
    {
        get => (bool?)((ITypedValue)Get(BestmixApplicationSettingKey.RecipeAuditTrailClaims))?.Value ?? false;
        set
        {
            if (RecipeAuditTrailClaims == value)
            {
                return;
            }

            ((ITypedValue)Get(BestmixApplicationSettingKey.RecipeAuditTrailClaims)).Value = value;
            NotifyOfPropertyChange(nameof(RecipeAuditTrailActive));
            NotifyOfPropertyChange(nameof(AuditTrailActive));
            NotifyOfPropertyChange(nameof(RecipeAuditTrailClaims));
        }
    }

    /// <summary>
    /// The declaration flag is one more input to RecipeAuditTrailActive, with the same early return
    /// on an unchanged value.
    /// </summary>
    public bool RecipeAuditTrailDeclaration
    {
        get => (bool?)((ITypedValue)Get(BestmixApplicationSettingKey.RecipeAuditTrailDeclaration))?.Value ?? false;
        set
        {
            if (RecipeAuditTrailDeclaration == value)
            {
                return;
            }

            ((ITypedValue)Get(BestmixApplicationSettingKey.RecipeAuditTrailDeclaration)).Value = value;
            NotifyOfPropertyChange(nameof(RecipeAuditTrailActive));
            NotifyOfPropertyChange(nameof(AuditTrailActive));
            NotifyOfPropertyChange(nameof(RecipeAuditTrailDeclaration));
        }
    }

    public bool RecipeAuditTrailProductionParameters
    {
        get => (bool?)((ITypedValue)Get(BestmixApplicationSettingKey.RecipeAuditTrailProductionParameters))?.Value ?? false;
        set
        {
            if (RecipeAuditTrailProductionParameters == value)
            {
                return;
            }

            ((ITypedValue)Get(BestmixApplicationSettingKey.RecipeAuditTrailProductionParameters)).Value = value;
            NotifyOfPropertyChange(nameof(RecipeAuditTrailActive));
            NotifyOfPropertyChange(nameof(AuditTrailActive));
            NotifyOfPropertyChange(nameof(RecipeAuditTrailProductionParameters));
        }
    }

    /// <summary>
    /// The composition flag is the last recipe flag in this group. Its setter notifies both
    /// aggregates before itself.
    /// </summary>
    public bool RecipeAuditTrailComposition
    {
        get => (bool?)((ITypedValue)Get(BestmixApplicationSettingKey.RecipeAuditTrailComposition))?.Value ?? false;
        set
        {
            if (RecipeAuditTrailComposition == value)
            {
                return;
            }

            ((ITypedValue)Get(BestmixApplicationSettingKey.RecipeAuditTrailComposition)).Value = value;
            NotifyOfPropertyChange(nameof(RecipeAuditTrailActive));
            NotifyOfPropertyChange(nameof(AuditTrailActive));
            NotifyOfPropertyChange(nameof(RecipeAuditTrailComposition));
        }
    }

    /// <summary>
    /// True as soon as any listed recipe flag is on. The OR short-circuits, so if
    /// RecipeAuditTrailGeneralInformation is true the remaining settings are not read. Example: all
    /// flags false except RecipeAuditTrailClaims gives true only after every earlier term has been
    /// evaluated as false. Nothing is cached, so the value always reflects the current store.
    /// </summary>
    public bool RecipeAuditTrailActive => RecipeAuditTrailGeneralInformation || RecipeAuditTrailMaterialConstraints || RecipeAuditTrailAnalysisValues
        || RecipeAuditTrailNutrientConstraints || RecipeAuditTrailParameters || RecipeAuditTrailParameterSettings || RecipeAuditTrailAllergens
        || RecipeAuditTrailDeclaration || RecipeAuditTrailProductionParameters || RecipeAuditTrailComposition || RecipeAuditTrailClaims;

    /// <summary>
    /// The retention value is a plain nullable int with no range check in this setter. Null and any
    /// integer, including zero or a negative number, are stored as given. Only its own notification
    /// is raised because no aggregate here reads it.
    /// </summary>
    public int? ProductionOrderAuditTrailKeepInformationFor
    {
        get => (int?)((ITypedValue)Get(BestmixApplicationSettingKey.ProductionOrderAuditTrailKeepInformationFor))?.Value;
        set
        {
            // Nullable comparison means a repeated null or an identical number returns early
            // without touching the store.
            if (ProductionOrderAuditTrailKeepInformationFor == value)
            {
                return;
            }

            ((ITypedValue)Get(BestmixApplicationSettingKey.ProductionOrderAuditTrailKeepInformationFor)).Value = value;
            NotifyOfPropertyChange(nameof(ProductionOrderAuditTrailKeepInformationFor));
        }
    }

    /// <summary>
    /// This flag is not part of ProductionOrderAuditTrailActive, so its setter notifies only itself
    /// and does not notify AuditTrailActive.
    /// </summary>
    public bool ProductionOrderAuditTrailAskReasonForChange
    {
        get => (bool?)((ITypedValue)Get(BestmixApplicationSettingKey.ProductionOrderAuditTrailAskReasonForChange))?.Value ?? false;
        set
        {
            if (ProductionOrderAuditTrailAskReasonForChange == value)
            {
                return;
            }

            ((ITypedValue)Get(BestmixApplicationSettingKey.ProductionOrderAuditTrailAskReasonForChange)).Value = value;
            NotifyOfPropertyChange(nameof(ProductionOrderAuditTrailAskReasonForChange));
        }
    }

    /// <summary>
    /// Together with ProductionOrderAuditTrailNutrientConstraints, this flag is one of the two
    /// inputs to ProductionOrderAuditTrailActive. That is why it notifies that aggregate and
    /// AuditTrailActive.
    /// </summary>
    public bool ProductionOrderAuditTrailMaterialConstraints
    {
        get => (bool?)((ITypedValue)Get(BestmixApplicationSettingKey.ProductionOrderAuditTrailMaterialConstraints))?.Value ?? false;
        set
        {
            if (ProductionOrderAuditTrailMaterialConstraints == value)
            {
                return;
            }

            ((ITypedValue)Get(BestmixApplicationSettingKey.ProductionOrderAuditTrailMaterialConstraints)).Value = value;
            NotifyOfPropertyChange(nameof(ProductionOrderAuditTrailActive));
            NotifyOfPropertyChange(nameof(AuditTrailActive));
            NotifyOfPropertyChange(nameof(ProductionOrderAuditTrailMaterialConstraints));
        }
    }

    /// <summary>
    /// This is the second input to ProductionOrderAuditTrailActive, with the same notification
    /// order as the material-constraints flag.
    /// </summary>
    public bool ProductionOrderAuditTrailNutrientConstraints
    {
        get => (bool?)((ITypedValue)Get(BestmixApplicationSettingKey.ProductionOrderAuditTrailNutrientConstraints))?.Value ?? false;
        set
        {
            if (ProductionOrderAuditTrailNutrientConstraints == value)
            {
                return;
            }

            ((ITypedValue)Get(BestmixApplicationSettingKey.ProductionOrderAuditTrailNutrientConstraints)).Value = value;
            NotifyOfPropertyChange(nameof(ProductionOrderAuditTrailActive));
            NotifyOfPropertyChange(nameof(AuditTrailActive));
            NotifyOfPropertyChange(nameof(ProductionOrderAuditTrailNutrientConstraints));
        }
    }

    /// <summary>
    /// Like the reason-for-change flag, this setting does not take part in
    /// ProductionOrderAuditTrailActive. Toggling it alone never changes that aggregate.
    /// </summary>
    public bool ProductionOrderAuditTrailExcludeExtraMaterials
    {
        get => (bool?)((ITypedValue)Get(BestmixApplicationSettingKey.ProductionOrderAuditTrailExcludeExtraMaterials))?.Value ?? false;
        set
        {
            if (ProductionOrderAuditTrailExcludeExtraMaterials == value)
            {
                return;
            }

            ((ITypedValue)Get(BestmixApplicationSettingKey.ProductionOrderAuditTrailExcludeExtraMaterials)).Value = value;
            NotifyOfPropertyChange(nameof(ProductionOrderAuditTrailExcludeExtraMaterials));
        }
    }

    /// <summary>
    /// Only the two constraint flags count. Example: MaterialConstraints false and
    /// NutrientConstraints true gives true, while AskReasonForChange or ExcludeExtraMaterials being
    /// true has no effect.
    /// </summary>
    public bool ProductionOrderAuditTrailActive => ProductionOrderAuditTrailMaterialConstraints || ProductionOrderAuditTrailNutrientConstraints;

    /// <summary>
    /// The reference cast of a null Value yields null, and a non-string Value throws
    /// InvalidCastException. Callers must expect null when nothing is stored.
    /// </summary>
    public string MySfrConnectorUrl
    {
        get => (string)((ITypedValue)Get(BestmixApplicationSettingKey.MySfrConnectorUrl))?.Value;
        set
        {
            // Ordinal comparison is case-sensitive, so changing only the letter case of the URL
            // counts as a change. Null and the empty string also differ: setting "" over null
            // writes and notifies even though MySfrConnectorConfigured stays false.
            if (string.Equals(MySfrConnectorUrl, value, StringComparison.Ordinal))
            {
                return;
            }

            ((ITypedValue)Get(BestmixApplicationSettingKey.MySfrConnectorUrl)).Value = value;
            // MySfrConnectorConfigured depends on this value, so it is notified before the URL
            // property itself.
            NotifyOfPropertyChange(nameof(MySfrConnectorConfigured));
            NotifyOfPropertyChange(nameof(MySfrConnectorUrl));
        }
    }

    /// <summary>
    /// The API user is the second of the three values that MySfrConnectorConfigured requires, with
    /// the same ordinal change check.
    /// </summary>
    public string MySfrConnectorApiUser
    {
        get => (string)((ITypedValue)Get(BestmixApplicationSettingKey.MySfrConnectorApiUser))?.Value;
        set
        {
            if (string.Equals(MySfrConnectorApiUser, value, StringComparison.Ordinal))
            {
                return;
            }

            ((ITypedValue)Get(BestmixApplicationSettingKey.MySfrConnectorApiUser)).Value = value;
            NotifyOfPropertyChange(nameof(MySfrConnectorConfigured));
            NotifyOfPropertyChange(nameof(MySfrConnectorApiUser));
        }
    }

    /// <summary>
    /// The API key is read and written through the same settings entry path as the other strings,
    /// as plain string data, and is the third input to MySfrConnectorConfigured.
    /// </summary>
    public string MySfrConnectorApiKey
    {
        get => (string)((ITypedValue)Get(BestmixApplicationSettingKey.MySfrConnectorApiKey))?.Value;
        set
        {
            if (string.Equals(MySfrConnectorApiKey, value, StringComparison.Ordinal))
            {
                return;
            }

            ((ITypedValue)Get(BestmixApplicationSettingKey.MySfrConnectorApiKey)).Value = value;
            NotifyOfPropertyChange(nameof(MySfrConnectorConfigured));
            NotifyOfPropertyChange(nameof(MySfrConnectorApiKey));
        }
    }

    /// <summary>
    /// All three MySfr values must pass IsNotNullOrEmpty. Example: URL and user set but key empty
    /// gives false, and the &amp;&amp; chain stops before checking the key if the URL is already
    /// missing.
    /// </summary>
    public bool MySfrConnectorConfigured => MySfrConnectorUrl.IsNotNullOrEmpty()
        && MySfrConnectorApiUser.IsNotNullOrEmpty()
        && MySfrConnectorApiKey.IsNotNullOrEmpty();

    /// <summary>
    /// The MyAfz connector uses a URL, a personal access token and a tenant GUID instead of a user
    /// and key. Each setter notifies MyAfzConnectorConfigured first.
    /// </summary>
    public string MyAfzConnectorUrl
    {
        get => (string)((ITypedValue)Get(BestmixApplicationSettingKey.MyAfzConnectorUrl))?.Value;
        set
        {
            if (string.Equals(MyAfzConnectorUrl, value, StringComparison.Ordinal))
            {
                return;
            }

            ((ITypedValue)Get(BestmixApplicationSettingKey.MyAfzConnectorUrl)).Value = value;
            NotifyOfPropertyChange(nameof(MyAfzConnectorConfigured));
            NotifyOfPropertyChange(nameof(MyAfzConnectorUrl));
        }
    }

    public string MyAfzConnectorApiPersonalAccessToken
    {
        get => (string)((ITypedValue)Get(BestmixApplicationSettingKey.MyAfzConnectorApiPersonalAccessToken))?.Value;
        set
        {
            if (string.Equals(MyAfzConnectorApiPersonalAccessToken, value, StringComparison.Ordinal))
            {
                return;
            }

            ((ITypedValue)Get(BestmixApplicationSettingKey.MyAfzConnectorApiPersonalAccessToken)).Value = value;
            NotifyOfPropertyChange(nameof(MyAfzConnectorConfigured));
            NotifyOfPropertyChange(nameof(MyAfzConnectorApiPersonalAccessToken));
        }
    }

    /// <summary>
    /// The tenant GUID is stored and compared as an ordinary string. Nothing here checks that it is
    /// a well-formed GUID, only that it is non-empty for the configured check.
    /// </summary>
    public string MyAfzConnectorApiTenantGuid
    {
        get => (string)((ITypedValue)Get(BestmixApplicationSettingKey.MyAfzConnectorApiTenantGuid))?.Value;
        set
        {
            if (string.Equals(MyAfzConnectorApiTenantGuid, value, StringComparison.Ordinal))
            {
                return;
            }

            ((ITypedValue)Get(BestmixApplicationSettingKey.MyAfzConnectorApiTenantGuid)).Value = value;
            NotifyOfPropertyChange(nameof(MyAfzConnectorConfigured));
            NotifyOfPropertyChange(nameof(MyAfzConnectorApiTenantGuid));
        }
    }

    /// <summary>
    /// The property passes the three stored values into IsMyAfzConnectorConfigured, so the property
    /// and the method cannot disagree on the rule.
    /// </summary>
    public bool MyAfzConnectorConfigured => IsMyAfzConnectorConfigured(MyAfzConnectorUrl, MyAfzConnectorApiPersonalAccessToken, MyAfzConnectorApiTenantGuid);

    /// <summary>
    /// The same three-part non-empty rule is applied to any strings passed in, not only the stored
    /// ones. Its result does not depend on the instance's current settings.
    /// </summary>
    public bool IsMyAfzConnectorConfigured(string connectorUrl, string connectorApiPAT, string connectorApiTenantGuid) =>
        connectorUrl.IsNotNullOrEmpty() && connectorApiPAT.IsNotNullOrEmpty() && connectorApiTenantGuid.IsNotNullOrEmpty();

    /// <summary>
    /// The selection is backed by a field rather than a settings key, so it is not read or written
    /// through Get.
    /// </summary>
    public ConnectorCrossReferenceTableSelections MyAfzConnectorCrossReferenceTables
    {
        get => _myAfzConnectorCrossReferenceTables;
        set
        {
            // The static object.Equals handles null on either side. For a type without an Equals
            // override it compares references, so assigning a new instance with identical contents
            // still notifies.
            if (Equals(_myAfzConnectorCrossReferenceTables, value))
            {
                return;
            }

            // The field is assigned before the notification so that listeners reading the property
            // in response see the new selection.
            _myAfzConnectorCrossReferenceTables = value;
            NotifyOfPropertyChange(nameof(MyAfzConnectorCrossReferenceTables));
        }
    }

    /// <summary>
    /// This is the first of the MyAfz cross-reference ids. Each one pairs a nullable id stored
    /// under its own key with a derived ListCrossReferenceTable property.
    /// </summary>
    public int? MyAfzIngredientCrossReferenceId
    {
        get => (int?)((ITypedValue)Get(BestmixApplicationSettingKey.MyAfzIngredientCrossReference))?.Value;
        set
        {
            if (MyAfzIngredientCrossReferenceId == value)
            {
                return;
            }

            ((ITypedValue)Get(BestmixApplicationSettingKey.MyAfzIngredientCrossReference)).Value = value;
            // The derived MyAfzIngredientCrossReference is notified ahead of the id because it
            // resolves its table from this id.
            NotifyOfPropertyChange(nameof(MyAfzIngredientCrossReference));
            NotifyOfPropertyChange(nameof(MyAfzIngredientCrossReferenceId));
        }
    }

    /// <summary>
    /// The table is resolved from the current id on every read through GetListObject. It is re-read
    /// by listeners only when the id setter notifies.
    /// </summary>
    public ListCrossReferenceTable MyAfzIngredientCrossReference => GetListObject<ListCrossReferenceTable>(MyAfzIngredientCrossReferenceId, true);

    /// <summary>
    /// The customer cross-reference id follows the same pattern, and a null id means no table is
    /// chosen.
    /// </summary>
    public int? MyAfzCustomerCrossReferenceId
    {
        get => (int?)((ITypedValue)Get(BestmixApplicationSettingKey.MyAfzCustomerCrossReference))?.Value;
        set
        {
            if (MyAfzCustomerCrossReferenceId == value)
            {
                return;
            }

            ((ITypedValue)Get(BestmixApplicationSettingKey.MyAfzCustomerCrossReference)).Value = value;
            NotifyOfPropertyChange(nameof(MyAfzCustomerCrossReference));
            NotifyOfPropertyChange(nameof(MyAfzCustomerCrossReferenceId));
        }
    }

    public ListCrossReferenceTable MyAfzCustomerCrossReference => GetListObject<ListCrossReferenceTable>(MyAfzCustomerCrossReferenceId, true);

    /// <summary>
    /// The site cross-reference id has its own settings key, independent of the other MyAfz tables.
    /// </summary>
    public int? MyAfzSiteCrossReferenceId
    {
        get => (int?)((ITypedValue)Get(BestmixApplicationSettingKey.MyAfzSiteCrossReference))?.Value;
        set
        {
            if (MyAfzSiteCrossReferenceId == value)
            {
                return;
            }

            ((ITypedValue)Get(BestmixApplicationSettingKey.MyAfzSiteCrossReference)).Value = value;
            NotifyOfPropertyChange(nameof(MyAfzSiteCrossReference));
            NotifyOfPropertyChange(nameof(MyAfzSiteCrossReferenceId));
        }
    }

    public ListCrossReferenceTable MyAfzSiteCrossReference => GetListObject<ListCrossReferenceTable>(MyAfzSiteCrossReferenceId, true);

    /// <summary>
    /// The nutrient cross-reference id follows the same id-then-object notification order.
    /// </summary>
    public int? MyAfzNutrientCrossReferenceId
    {
        get => (int?)((ITypedValue)Get(BestmixApplicationSettingKey.MyAfzNutrientCrossReference))?.Value;
        set
        {
            if (MyAfzNutrientCrossReferenceId == value)
            {
                return;
            }

            ((ITypedValue)Get(BestmixApplicationSettingKey.MyAfzNutrientCrossReference)).Value = value;
            NotifyOfPropertyChange(nameof(MyAfzNutrientCrossReference));
            NotifyOfPropertyChange(nameof(MyAfzNutrientCrossReferenceId));
        }
    }

    public ListCrossReferenceTable MyAfzNutrientCrossReference => GetListObject<ListCrossReferenceTable>(MyAfzNutrientCrossReferenceId, true);

    /// <summary>
    /// The unit cross-reference is the last MyAfz table id here, and its derived object is resolved
    /// the same way as the others.
    /// </summary>
    public int? MyAfzUnitCrossReferenceId
    {
        get => (int?)((ITypedValue)Get(BestmixApplicationSettingKey.MyAfzUnitCrossReference))?.Value;
        set
        {
            if (MyAfzUnitCrossReferenceId == value)
            {
                return;
            }

            ((ITypedValue)Get(BestmixApplicationSettingKey.MyAfzUnitCrossReference)).Value = value;
            NotifyOfPropertyChange(nameof(MyAfzUnitCrossReference));
            NotifyOfPropertyChange(nameof(MyAfzUnitCrossReferenceId));
        }
    }

    public ListCrossReferenceTable MyAfzUnitCrossReference => GetListObject<ListCrossReferenceTable>(MyAfzUnitCrossReferenceId, true);

    /// <summary>
    /// The MyCvb connector settings mirror the MyAfz ones member for member, each backed by its own
    /// MyCvb setting keys.
    /// </summary>
    public string MyCvbConnectorUrl
    {
        get => (string)((ITypedValue)Get(BestmixApplicationSettingKey.MyCvbConnectorUrl))?.Value;
        set
        {
            if (string.Equals(MyCvbConnectorUrl, value, StringComparison.Ordinal))
            {
                return;
            }

            ((ITypedValue)Get(BestmixApplicationSettingKey.MyCvbConnectorUrl)).Value = value;
            NotifyOfPropertyChange(nameof(MyCvbConnectorConfigured));
            NotifyOfPropertyChange(nameof(MyCvbConnectorUrl));
        }
    }

    public string MyCvbConnectorApiPersonalAccessToken
    {
        get => (string)((ITypedValue)Get(BestmixApplicationSettingKey.MyCvbConnectorApiPersonalAccessToken))?.Value;
        set
        {
            if (string.Equals(MyCvbConnectorApiPersonalAccessToken, value, StringComparison.Ordinal))
            {
                return;
            }

            ((ITypedValue)Get(BestmixApplicationSettingKey.MyCvbConnectorApiPersonalAccessToken)).Value = value;
            NotifyOfPropertyChange(nameof(MyCvbConnectorConfigured));
            NotifyOfPropertyChange(nameof(MyCvbConnectorApiPersonalAccessToken));
        }
    }

    public string MyCvbConnectorApiTenantGuid
    {
        get => (string)((ITypedValue)Get(BestmixApplicationSettingKey.MyCvbConnectorApiTenantGuid))?.Value;
        set
        {
            if (string.Equals(MyCvbConnectorApiTenantGuid, value, StringComparison.Ordinal))
            {
                return;
            }

            ((ITypedValue)Get(BestmixApplicationSettingKey.MyCvbConnectorApiTenantGuid)).Value = value;
            NotifyOfPropertyChange(nameof(MyCvbConnectorConfigured));
            NotifyOfPropertyChange(nameof(MyCvbConnectorApiTenantGuid));
        }
    }

    /// <summary>
    /// The property delegates to IsMyCvbConnectorConfigured with the stored values, so a single
    /// empty value makes it false.
    /// </summary>
    public bool MyCvbConnectorConfigured => IsMyCvbConnectorConfigured(MyCvbConnectorUrl, MyCvbConnectorApiPersonalAccessToken, MyCvbConnectorApiTenantGuid);

    /// <summary>
    /// This applies the same rule as IsMyAfzConnectorConfigured: all three strings must pass
    /// IsNotNullOrEmpty, evaluated left to right with short-circuit.
    /// </summary>
    public bool IsMyCvbConnectorConfigured(string connectorUrl, string connectorApiPAT, string connectorApiTenantGuid) =>
        connectorUrl.IsNotNullOrEmpty() && connectorApiPAT.IsNotNullOrEmpty() && connectorApiTenantGuid.IsNotNullOrEmpty();

    /// <summary>
    /// The selection is field-backed like the MyAfz selection, and the same static Equals check
    /// decides whether a notification is raised.
    /// </summary>
    public ConnectorCrossReferenceTableSelections MyCvbConnectorCrossReferenceTables
    {
        get => _myCvbConnectorCrossReferenceTables;
        set
        {
            if (Equals(_myCvbConnectorCrossReferenceTables, value))
            {
                return;
            }

            _myCvbConnectorCrossReferenceTables = value;
            NotifyOfPropertyChange(nameof(MyCvbConnectorCrossReferenceTables));
        }
    }

    /// <summary>
    /// The MyCvb ingredient cross-reference id is stored under its own key and drives
    /// MyCvbIngredientCrossReference.
    /// </summary>
    public int? MyCvbIngredientCrossReferenceId
    {
        get => (int?)((ITypedValue)Get(BestmixApplicationSettingKey.MyCvbIngredientCrossReference))?.Value;
        set
        {
            if (MyCvbIngredientCrossReferenceId == value)
            {
                return;
            }

            ((ITypedValue)Get(BestmixApplicationSettingKey.MyCvbIngredientCrossReference)).Value = value;
            NotifyOfPropertyChange(nameof(MyCvbIngredientCrossReference));
            NotifyOfPropertyChange(nameof(MyCvbIngredientCrossReferenceId));
        }
    }

    public ListCrossReferenceTable MyCvbIngredientCrossReference => GetListObject<ListCrossReferenceTable>(MyCvbIngredientCrossReferenceId, true);

    /// <summary>
    /// The MyCvb customer cross-reference id notifies its derived table property before itself.
    /// </summary>
    public int? MyCvbCustomerCrossReferenceId
    {
        get => (int?)((ITypedValue)Get(BestmixApplicationSettingKey.MyCvbCustomerCrossReference))?.Value;
        set
        {
            if (MyCvbCustomerCrossReferenceId == value)
            {
                return;
            }

            ((ITypedValue)Get(BestmixApplicationSettingKey.MyCvbCustomerCrossReference)).Value = value;
            NotifyOfPropertyChange(nameof(MyCvbCustomerCrossReference));
            NotifyOfPropertyChange(nameof(MyCvbCustomerCrossReferenceId));
        }
    }

    /// <summary>
    /// The customer table is resolved from MyCvbCustomerCrossReferenceId on each read, in the same
    /// way as the other cross-reference tables.
    /// </summary>
    public ListCrossReferenceTable MyCvbCustomerCrossReference => GetListObject<ListCrossReferenceTable>(MyCvbCustomerCrossReferenceId, true);
}
