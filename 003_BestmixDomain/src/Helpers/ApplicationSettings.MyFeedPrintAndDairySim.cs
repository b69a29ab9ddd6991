/*
 * Exposes the connector settings for Sustell, Up! H, MyFeedPrint and DairySim as typed properties,
 * and derives readiness flags from them. Most scalar properties read and write an ITypedValue
 * entry that Get returns for a BestmixApplicationSettingKey, while the cross-reference table
 * selections and the Display* strings sit in plain backing fields outside that keyed store. Each
 * id property is paired with a read-only list-object property that calls GetListObject with the
 * current id on every read, so changing the id is the way to change the object. Setters ignore
 * equal values; otherwise they write the store and raise change notifications for the paired
 * object, any readiness flag that depends on the value, and the property itself. The readiness
 * checks only test that required strings are non-blank and required ids are non-null; they do not
 * load or check the referenced lists.
 */
using System;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Utilities;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.UpHPredictionData;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Helpers;

public partial class ApplicationSettings : OverwritableObjectWithListObjects, IHasFieldErrors
{
    /// <summary>
    /// Has no backing state of its own: GetListObject is called with
    /// SustellNutrientCrossReferenceId on each access, so the result follows whatever id is stored.
    /// </summary>
    public ListCrossReferenceTable SustellNutrientCrossReference => GetListObject<ListCrossReferenceTable>(SustellNutrientCrossReferenceId, true);

    /// <summary>
    /// Id of the Sustell origin cross-reference table, stored as a boxed nullable int in the
    /// settings entry for SustellOriginCrossReference; null means no table is selected and makes
    /// IsSustellSystemConfigured false.
    /// </summary>
    public int? SustellOriginCrossReferenceId
    {
        // The null-conditional yields null when Get returns no entry, and the int? cast requires
        // the stored Value to be a boxed int or null; any other boxed type throws
        // InvalidCastException.
        get => (int?)((ITypedValue)Get(BestmixApplicationSettingKey.SustellOriginCrossReference))?.Value;
        set
        {
            // Nullable comparison: null == null counts as equal, so setting null over null writes
            // nothing and raises no notifications.
            if (SustellOriginCrossReferenceId == value) return;

            ((ITypedValue)Get(BestmixApplicationSettingKey.SustellOriginCrossReference)).Value = value;

            // Notifications follow the write, so listeners that re-read the list object or the
            // readiness flags see the new id. Both IsSustellSystemConfigured and
            // IsSustellConfigured are raised because one mirrors the other.
            NotifyOfPropertyChange(() => SustellOriginCrossReference);
            NotifyOfPropertyChange(() => IsSustellSystemConfigured);
            NotifyOfPropertyChange(() => IsSustellConfigured);
            NotifyOfPropertyChange(() => SustellOriginCrossReferenceId);
        }
    }

    /// <summary>
    /// Re-resolved from SustellOriginCrossReferenceId on every read; it is never assigned directly,
    /// which is why the id setter raises its change notification.
    /// </summary>
    public ListCrossReferenceTable SustellOriginCrossReference => GetListObject<ListCrossReferenceTable>(SustellOriginCrossReferenceId, true);

    /// <summary>
    /// Id of the Sustell animal-type cross-reference table; required by IsSustellSystemConfigured.
    /// </summary>
    public int? SustellAnimalTypeCrossReferenceId
    {
        get => (int?)((ITypedValue)Get(BestmixApplicationSettingKey.SustellAnimalTypeCrossReference))?.Value;
        set
        {
            // Unlike the getter, the setter below casts Get's result without a null check, so it
            // expects the settings entry for this key to exist.
            if (SustellAnimalTypeCrossReferenceId == value) return;

            ((ITypedValue)Get(BestmixApplicationSettingKey.SustellAnimalTypeCrossReference)).Value = value;

            NotifyOfPropertyChange(() => SustellAnimalTypeCrossReference);
            NotifyOfPropertyChange(() => IsSustellSystemConfigured);
            NotifyOfPropertyChange(() => IsSustellConfigured);
            NotifyOfPropertyChange(() => SustellAnimalTypeCrossReferenceId);
        }
    }

    /// <summary>
    /// Resolved from SustellAnimalTypeCrossReferenceId on each read, like the other list-object
    /// properties.
    /// </summary>
    public ListCrossReferenceTable SustellAnimalTypeCrossReference => GetListObject<ListCrossReferenceTable>(SustellAnimalTypeCrossReferenceId, true);

    /// <summary>
    /// Id of the unit system used for Sustell; its list object is a ListUnitSystem rather than a
    /// cross-reference table.
    /// </summary>
    public int? SustellUnitSystemId
    {
        get => (int?)((ITypedValue)Get(BestmixApplicationSettingKey.SustellUnitSystem))?.Value;
        set
        {
            if (SustellUnitSystemId == value) return;

            ((ITypedValue)Get(BestmixApplicationSettingKey.SustellUnitSystem)).Value = value;

            NotifyOfPropertyChange(() => SustellUnitSystem);
            NotifyOfPropertyChange(() => IsSustellSystemConfigured);
            NotifyOfPropertyChange(() => IsSustellConfigured);
            NotifyOfPropertyChange(() => SustellUnitSystemId);
        }
    }

    public ListUnitSystem SustellUnitSystem => GetListObject<ListUnitSystem>(SustellUnitSystemId, true);

    /// <summary>
    /// Id of the Sustell input-parameter cross-reference table; required by
    /// IsSustellSystemConfigured.
    /// </summary>
    public int? SustellInputParameterCrossReferenceId
    {
        get => (int?)((ITypedValue)Get(BestmixApplicationSettingKey.SustellInputParameterCrossReference))?.Value;
        set
        {
            if (SustellInputParameterCrossReferenceId == value) return;

            ((ITypedValue)Get(BestmixApplicationSettingKey.SustellInputParameterCrossReference)).Value = value;

            NotifyOfPropertyChange(() => SustellInputParameterCrossReference);
            NotifyOfPropertyChange(() => IsSustellSystemConfigured);
            NotifyOfPropertyChange(() => IsSustellConfigured);
            NotifyOfPropertyChange(() => SustellInputParameterCrossReferenceId);
        }
    }

    public ListCrossReferenceTable SustellInputParameterCrossReference => GetListObject<ListCrossReferenceTable>(SustellInputParameterCrossReferenceId, true);

    /// <summary>
    /// Id of the Sustell result-parameter cross-reference table; required by
    /// IsSustellSystemConfigured.
    /// </summary>
    public int? SustellResultParameterCrossReferenceId
    {
        get => (int?)((ITypedValue)Get(BestmixApplicationSettingKey.SustellResultParameterCrossReference))?.Value;
        set
        {
            if (SustellResultParameterCrossReferenceId == value) return;

            ((ITypedValue)Get(BestmixApplicationSettingKey.SustellResultParameterCrossReference)).Value = value;

            NotifyOfPropertyChange(() => SustellResultParameterCrossReference);
            NotifyOfPropertyChange(() => IsSustellSystemConfigured);
            NotifyOfPropertyChange(() => IsSustellConfigured);
            NotifyOfPropertyChange(() => SustellResultParameterCrossReferenceId);
        }
    }

    public ListCrossReferenceTable SustellResultParameterCrossReference => GetListObject<ListCrossReferenceTable>(SustellResultParameterCrossReferenceId, true);

    /// <summary>
    /// Returns the same value as IsSustellSystemConfigured, which is why every Sustell id setter
    /// raises notifications for both properties.
    /// </summary>
    public bool IsSustellConfigured => IsSustellSystemConfigured;

    /// <summary>
    /// True only when both strings are set and all seven ids are non-null. Example: environment and
    /// customer id filled, six ids set but SustellUnitSystemId null, gives false at the unit-system
    /// check.
    /// </summary>
    public bool IsSustellSystemConfigured
    {
        get
        {
            // IsNullOrWhiteSpace treats null, "" and whitespace-only text such as "  " alike, so a
            // blank value counts as not configured.
            if (string.IsNullOrWhiteSpace(SustellEnvironment) || string.IsNullOrWhiteSpace(SustellCustomerId))
                return false;

            // Each id check returns false at the first missing id; the order of the checks does
            // not change the result.
            if (SustellIngredientCrossReferenceId == null)
                return false;

            if (SustellOriginCrossReferenceId == null)
                return false;

            if (SustellAnimalTypeCrossReferenceId == null)
                return false;

            if (SustellUnitSystemId == null)
                return false;

            if (SustellInputParameterCrossReferenceId == null)
                return false;

            if (SustellResultParameterCrossReferenceId == null)
                return false;

            // The nutrient id is the last requirement; it is read here through
            // SustellNutrientCrossReferenceId.
            return SustellNutrientCrossReferenceId != null;
        }
    }

    #region Up! H

    /// <summary>
    /// Plain string setting for Up! H; it is not part of IsUpHPredictionConfigured and raises only
    /// its own notification.
    /// </summary>
    public string UpHPredictionEnvironment
    {
        get => (string)((ITypedValue)Get(BestmixApplicationSettingKey.UpHPredictionEnvironment))?.Value;
        set
        {
            // string.Equals(string, string) is ordinal and null-safe, so null over null, or the
            // same text, leaves the store untouched.
            if (string.Equals(UpHPredictionEnvironment, value)) return;

            ((ITypedValue)Get(BestmixApplicationSettingKey.UpHPredictionEnvironment)).Value = value;
            NotifyOfPropertyChange(() => UpHPredictionEnvironment);
        }
    }

    /// <summary>
    /// Id of the Up! H nutrient cross-reference table; required by IsUpHPredictionSystemConfigured.
    /// </summary>
    public int? UpHPredictionNutrientCrossReferenceId
    {
        get => (int?)((ITypedValue)Get(BestmixApplicationSettingKey.UpHPredictionNutrientCrossReference))?.Value;
        set
        {
            if (UpHPredictionNutrientCrossReferenceId == value) return;

            ((ITypedValue)Get(BestmixApplicationSettingKey.UpHPredictionNutrientCrossReference)).Value = value;

            // Only the list object and the id are notified, since the Up! H readiness check is a
            // method and has no property to notify.
            NotifyOfPropertyChange(() => UpHPredictionNutrientCrossReference);
            NotifyOfPropertyChange(() => UpHPredictionNutrientCrossReferenceId);
        }
    }

    public ListCrossReferenceTable UpHPredictionNutrientCrossReference => GetListObject<ListCrossReferenceTable>(UpHPredictionNutrientCrossReferenceId, true);

    /// <summary>
    /// Id of the library item used for Up! H, resolved to a ListLibrary by
    /// UpHPredictionLibraryItem.
    /// </summary>
    public int? UpHPredictionLibraryItemId
    {
        get => (int?)((ITypedValue)Get(BestmixApplicationSettingKey.UpHPredictionLibraryItem))?.Value;
        set
        {
            if (UpHPredictionLibraryItemId == value) return;

            ((ITypedValue)Get(BestmixApplicationSettingKey.UpHPredictionLibraryItem)).Value = value;

            NotifyOfPropertyChange(() => UpHPredictionLibraryItem);
            NotifyOfPropertyChange(() => UpHPredictionLibraryItemId);
        }
    }

    public ListLibrary UpHPredictionLibraryItem => GetListObject<ListLibrary>(UpHPredictionLibraryItemId, true);

    /// <summary>
    /// Id of the unit system used for Up! H; required by IsUpHPredictionSystemConfigured.
    /// </summary>
    public int? UpHPredictionUnitSystemId
    {
        get => (int?)((ITypedValue)Get(BestmixApplicationSettingKey.UpHPredictionUnitSystem))?.Value;
        set
        {
            if (UpHPredictionUnitSystemId == value) return;

            ((ITypedValue)Get(BestmixApplicationSettingKey.UpHPredictionUnitSystem)).Value = value;

            NotifyOfPropertyChange(() => UpHPredictionUnitSystem);
            NotifyOfPropertyChange(() => UpHPredictionUnitSystemId);
        }
    }

    public ListUnitSystem UpHPredictionUnitSystem => GetListObject<ListUnitSystem>(UpHPredictionUnitSystemId, true);

    /// <summary>
    /// Combines per-call data with the stored settings: the passed UpHPredictionData must report a
    /// valid connector URL and all three Up! H ids must be set.
    /// </summary>
    public bool IsUpHPredictionConfigured(UpHPredictionData upHPredictionData)
    {
        // The property pattern is false for a null argument, and && short-circuits, so the
        // settings check only runs when the data has IsConnectorUrlValid true.
        return upHPredictionData is { IsConnectorUrlValid: true } && IsUpHPredictionSystemConfigured();
    }

    /// <summary>
    /// Checks the three Up! H ids for null; UpHPredictionEnvironment plays no part here.
    /// </summary>
    private bool IsUpHPredictionSystemConfigured()
    {
        if (UpHPredictionNutrientCrossReferenceId == null)
            return false;

        if (UpHPredictionLibraryItemId == null)
            return false;

        return UpHPredictionUnitSystemId != null;
    }

    #endregion Up! H

    #region MyFeedPrint

    /// <summary>
    /// Environment name for MyFeedPrint; together with the API key it must be non-blank for
    /// IsMyFeedPrintConfigured.
    /// </summary>
    public string MyFeedPrintEnvironment
    {
        get => (string)((ITypedValue)Get(BestmixApplicationSettingKey.MyFeedPrintEnvironment))?.Value;
        set
        {
            if (string.Equals(MyFeedPrintEnvironment, value)) return;

            ((ITypedValue)Get(BestmixApplicationSettingKey.MyFeedPrintEnvironment)).Value = value;

            // Raised before the property's own notification so listeners bound to the readiness
            // flag re-evaluate with the new value already stored.
            NotifyOfPropertyChange(() => IsMyFeedPrintConfigured);
            NotifyOfPropertyChange(() => MyFeedPrintEnvironment);
        }
    }

    /// <summary>
    /// Connector API key for MyFeedPrint, held in the keyed settings store like the other strings.
    /// </summary>
    public string MyFeedPrintConnectorApiKey
    {
        get => (string)((ITypedValue)Get(BestmixApplicationSettingKey.MyFeedPrintConnectorApiKey))?.Value;
        set
        {
            if (string.Equals(MyFeedPrintConnectorApiKey, value)) return;

            ((ITypedValue)Get(BestmixApplicationSettingKey.MyFeedPrintConnectorApiKey)).Value = value;

            NotifyOfPropertyChange(() => IsMyFeedPrintConfigured);
            NotifyOfPropertyChange(() => MyFeedPrintConnectorApiKey);
        }
    }

    /// <summary>
    /// Held in a backing field rather than the keyed store, and not part of
    /// IsMyFeedPrintConfigured, so changing it raises only its own notification.
    /// </summary>
    public ConnectorCrossReferenceTableSelections MyFeedPrintCrossReferenceTables
    {
        get => _myFeedPrintCrossReferenceTables;
        set
        {
            // object.Equals is null-safe and uses the type's Equals, which is reference equality
            // unless ConnectorCrossReferenceTableSelections overrides it.
            if (object.Equals(_myFeedPrintCrossReferenceTables, value)) return;

            _myFeedPrintCrossReferenceTables = value;
            NotifyOfPropertyChange(() => MyFeedPrintCrossReferenceTables);
        }
    }

    /// <summary>
    /// Id of the MyFeedPrint ingredient cross-reference table; each of the six MyFeedPrint ids is
    /// required by IsMyFeedPrintConfigured.
    /// </summary>
    public int? MyFeedPrintIngredientCrossReferenceId
    {
        get => (int?)((ITypedValue)Get(BestmixApplicationSettingKey.MyFeedPrintIngredientCrossReference))?.Value;
        set
        {
            if (MyFeedPrintIngredientCrossReferenceId == value) return;

            ((ITypedValue)Get(BestmixApplicationSettingKey.MyFeedPrintIngredientCrossReference)).Value = value;

            NotifyOfPropertyChange(() => MyFeedPrintIngredientCrossReference);
            NotifyOfPropertyChange(() => IsMyFeedPrintConfigured);
            NotifyOfPropertyChange(() => MyFeedPrintIngredientCrossReferenceId);
        }
    }

    public ListCrossReferenceTable MyFeedPrintIngredientCrossReference => GetListObject<ListCrossReferenceTable>(MyFeedPrintIngredientCrossReferenceId, true);

    /// <summary>
    /// Id of the MyFeedPrint origin cross-reference table.
    /// </summary>
    public int? MyFeedPrintOriginCrossReferenceId
    {
        get => (int?)((ITypedValue)Get(BestmixApplicationSettingKey.MyFeedPrintOriginCrossReference))?.Value;
        set
        {
            if (MyFeedPrintOriginCrossReferenceId == value) return;

            ((ITypedValue)Get(BestmixApplicationSettingKey.MyFeedPrintOriginCrossReference)).Value = value;

            NotifyOfPropertyChange(() => MyFeedPrintOriginCrossReference);
            NotifyOfPropertyChange(() => IsMyFeedPrintConfigured);
            NotifyOfPropertyChange(() => MyFeedPrintOriginCrossReferenceId);
        }
    }

    public ListCrossReferenceTable MyFeedPrintOriginCrossReference => GetListObject<ListCrossReferenceTable>(MyFeedPrintOriginCrossReferenceId, true);

    /// <summary>
    /// Id of the MyFeedPrint site cross-reference table.
    /// </summary>
    public int? MyFeedPrintSiteCrossReferenceId
    {
        get => (int?)((ITypedValue)Get(BestmixApplicationSettingKey.MyFeedPrintSiteCrossReference))?.Value;
        set
        {
            if (MyFeedPrintSiteCrossReferenceId == value) return;

            ((ITypedValue)Get(BestmixApplicationSettingKey.MyFeedPrintSiteCrossReference)).Value = value;

            NotifyOfPropertyChange(() => MyFeedPrintSiteCrossReference);
            NotifyOfPropertyChange(() => IsMyFeedPrintConfigured);
            NotifyOfPropertyChange(() => MyFeedPrintSiteCrossReferenceId);
        }
    }

    public ListCrossReferenceTable MyFeedPrintSiteCrossReference => GetListObject<ListCrossReferenceTable>(MyFeedPrintSiteCrossReferenceId, true);

    /// <summary>
    /// Id of the MyFeedPrint unit system, resolved to a ListUnitSystem.
    /// </summary>
    public int? MyFeedPrintUnitSystemId
    {
        get => (int?)((ITypedValue)Get(BestmixApplicationSettingKey.MyFeedPrintUnitSystem))?.Value;
        set
        {
            if (MyFeedPrintUnitSystemId == value) return;

            ((ITypedValue)Get(BestmixApplicationSettingKey.MyFeedPrintUnitSystem)).Value = value;

            NotifyOfPropertyChange(() => MyFeedPrintUnitSystem);
            NotifyOfPropertyChange(() => IsMyFeedPrintConfigured);
            NotifyOfPropertyChange(() => MyFeedPrintUnitSystemId);
        }
    }

    public ListUnitSystem MyFeedPrintUnitSystem => GetListObject<ListUnitSystem>(MyFeedPrintUnitSystemId, true);

    /// <summary>
    /// Id of the MyFeedPrint input-nutrient cross-reference table.
    /// </summary>
    public int? MyFeedPrintInputNutrientCrossReferenceId
    {
        get => (int?)((ITypedValue)Get(BestmixApplicationSettingKey.MyFeedPrintInputNutrientCrossReference))?.Value;
        set
        {
            if (MyFeedPrintInputNutrientCrossReferenceId == value) return;

            ((ITypedValue)Get(BestmixApplicationSettingKey.MyFeedPrintInputNutrientCrossReference)).Value = value;

            NotifyOfPropertyChange(() => MyFeedPrintInputNutrientCrossReference);
            NotifyOfPropertyChange(() => IsMyFeedPrintConfigured);
            NotifyOfPropertyChange(() => MyFeedPrintInputNutrientCrossReferenceId);
        }
    }

    public ListCrossReferenceTable MyFeedPrintInputNutrientCrossReference => GetListObject<ListCrossReferenceTable>(MyFeedPrintInputNutrientCrossReferenceId, true);

    /// <summary>
    /// Id of the MyFeedPrint result-nutrient cross-reference table.
    /// </summary>
    public int? MyFeedPrintResultNutrientCrossReferenceId
    {
        get => (int?)((ITypedValue)Get(BestmixApplicationSettingKey.MyFeedPrintResultNutrientCrossReference))?.Value;
        set
        {
            if (MyFeedPrintResultNutrientCrossReferenceId == value) return;

            ((ITypedValue)Get(BestmixApplicationSettingKey.MyFeedPrintResultNutrientCrossReference)).Value = value;

            NotifyOfPropertyChange(() => MyFeedPrintResultNutrientCrossReference);
            NotifyOfPropertyChange(() => IsMyFeedPrintConfigured);
            NotifyOfPropertyChange(() => MyFeedPrintResultNutrientCrossReferenceId);
        }
    }

    public ListCrossReferenceTable MyFeedPrintResultNutrientCrossReference => GetListObject<ListCrossReferenceTable>(MyFeedPrintResultNutrientCrossReferenceId, true);

    /// <summary>
    /// True only when the environment and API key are non-blank and all six ids are set. Example:
    /// everything filled except MyFeedPrintSiteCrossReferenceId gives false at the site check.
    /// </summary>
    public bool IsMyFeedPrintConfigured
    {
        get
        {
            // A whitespace-only environment or key counts as missing, the same rule as the Sustell
            // check.
            if (string.IsNullOrWhiteSpace(MyFeedPrintEnvironment) || string.IsNullOrWhiteSpace(MyFeedPrintConnectorApiKey))
                return false;

            if (MyFeedPrintIngredientCrossReferenceId == null)
                return false;

            if (MyFeedPrintOriginCrossReferenceId == null)
                return false;

            if (MyFeedPrintSiteCrossReferenceId == null)
                return false;

            if (MyFeedPrintUnitSystemId == null)
                return false;

            if (MyFeedPrintInputNutrientCrossReferenceId == null)
                return false;

            // The result-nutrient id is the final requirement; reaching this line means every
            // earlier check passed.
            return MyFeedPrintResultNutrientCrossReferenceId != null;
        }
    }

    #endregion MyFeedPrint

    #region DairySim

    /// <summary>
    /// Connector URL string for DairySim; none of the DairySim setters raise a readiness
    /// notification.
    /// </summary>
    public string DairySimURLConnector
    {
        get => (string)((ITypedValue)Get(BestmixApplicationSettingKey.DairySimURLConnector))?.Value;
        set
        {
            if (string.Equals(DairySimURLConnector, value)) return;

            ((ITypedValue)Get(BestmixApplicationSettingKey.DairySimURLConnector)).Value = value;
            NotifyOfPropertyChange(() => DairySimURLConnector);
        }
    }

    /// <summary>
    /// Authenticator URL string for DairySim, stored under its own settings key.
    /// </summary>
    public string DairySimURLAuthenticator
    {
        get => (string)((ITypedValue)Get(BestmixApplicationSettingKey.DairySimURLAuthenticator))?.Value;
        set
        {
            if (string.Equals(DairySimURLAuthenticator, value)) return;

            ((ITypedValue)Get(BestmixApplicationSettingKey.DairySimURLAuthenticator)).Value = value;
            NotifyOfPropertyChange(() => DairySimURLAuthenticator);
        }
    }

    /// <summary>
    /// Stored API key; it is independent of DisplayDairySimAPIKey, and setting one does not change
    /// the other.
    /// </summary>
    public string DairySimAPIKey
    {
        get => (string)((ITypedValue)Get(BestmixApplicationSettingKey.DairySimAPIKey))?.Value;
        set
        {
            if (string.Equals(DairySimAPIKey, value)) return;

            ((ITypedValue)Get(BestmixApplicationSettingKey.DairySimAPIKey)).Value = value;
            NotifyOfPropertyChange(() => DairySimAPIKey);
        }
    }

    /// <summary>
    /// JsonIgnore keeps this value out of Newtonsoft.Json serialization of the settings object; it
    /// lives only in its backing field, not in the keyed store.
    /// </summary>
    [JsonIgnore]
    public string DisplayDairySimAPIKey
    {
        get => _displayDairySimAPIKey;
        set
        {
            // Same ordinal, null-safe equality guard as the stored string settings.
            if (string.Equals(_displayDairySimAPIKey, value)) return;

            _displayDairySimAPIKey = value;
            NotifyOfPropertyChange(() => DisplayDairySimAPIKey);
        }
    }

    /// <summary>
    /// Stored company key for DairySim; DisplayDairySimCompanyKey is a separate field and is not
    /// updated from here.
    /// </summary>
    public string DairySimCompanyKey
    {
        get => (string)((ITypedValue)Get(BestmixApplicationSettingKey.DairySimCompanyKey))?.Value;
        set
        {
            if (string.Equals(DairySimCompanyKey, value)) return;

            ((ITypedValue)Get(BestmixApplicationSettingKey.DairySimCompanyKey)).Value = value;
            NotifyOfPropertyChange(() => DairySimCompanyKey);
        }
    }

    /// <summary>
    /// Not serialized by Newtonsoft.Json and not written to the keyed store; only this property's
    /// notification is raised.
    /// </summary>
    [JsonIgnore]
    public string DisplayDairySimCompanyKey
    {
        get => _displayDairySimCompanyKey;
        set
        {
            if (string.Equals(_displayDairySimCompanyKey, value)) return;

            _displayDairySimCompanyKey = value;
            NotifyOfPropertyChange(() => DisplayDairySimCompanyKey);
        }
    }

    /// <summary>
    /// Client id for DairySim, stored under its own settings key.
    /// </summary>
    public string DairySimClientId
    {
        get => (string)((ITypedValue)Get(BestmixApplicationSettingKey.DairySimClientId))?.Value;
        set
        {
            if (string.Equals(DairySimClientId, value)) return;

            ((ITypedValue)Get(BestmixApplicationSettingKey.DairySimClientId)).Value = value;
            NotifyOfPropertyChange(() => DairySimClientId);
        }
    }

    /// <summary>
    /// Stored client secret; its counterpart DisplayDairySimClientSecret is held separately and not
    /// synchronized by either setter.
    /// </summary>
    public string DairySimClientSecret
    {
        get => (string)((ITypedValue)Get(BestmixApplicationSettingKey.DairySimClientSecret))?.Value;
        set
        {
            if (string.Equals(DairySimClientSecret, value)) return;

            ((ITypedValue)Get(BestmixApplicationSettingKey.DairySimClientSecret)).Value = value;
            NotifyOfPropertyChange(() => DairySimClientSecret);
        }
    }

    /// <summary>
    /// JsonIgnore keeps this field-backed value out of JSON output; it does not pass through Get.
    /// </summary>
    [JsonIgnore]
    public string DisplayDairySimClientSecret
    {
        get => _displayDairySimClientSecret;
        set
        {
            if (string.Equals(_displayDairySimClientSecret, value)) return;

            _displayDairySimClientSecret = value;
            NotifyOfPropertyChange(() => DisplayDairySimClientSecret);
        }
    }

    /// <summary>
    /// Field-backed selections for DairySim, handled like MyFeedPrintCrossReferenceTables and
    /// outside the keyed store.
    /// </summary>
    public ConnectorCrossReferenceTableSelections DairySimConnectorCrossReferenceTables
    {
        get => _dairySimConnectorCrossReferenceTables;
        set
        {
            // object.Equals handles null on either side, so assigning null over null raises no
            // notification.
            if (object.Equals(_dairySimConnectorCrossReferenceTables, value)) return;

            _dairySimConnectorCrossReferenceTables = value;
            NotifyOfPropertyChange(() => DairySimConnectorCrossReferenceTables);
        }
    }

    /// <summary>
    /// Id of the DairySim customer cross-reference table; DairySimCustomerCrossReference resolves
    /// the list object from it on each read.
    /// </summary>
    public int? DairySimCustomerCrossReferenceId
    {
        get => (int?)((ITypedValue)Get(BestmixApplicationSettingKey.DairySimCustomerCrossReference))?.Value;
        set
        {
            if (DairySimCustomerCrossReferenceId == value) return;

            ((ITypedValue)Get(BestmixApplicationSettingKey.DairySimCustomerCrossReference)).Value = value;

            // Only the list object and the id are notified, because no readiness property here
            // depends on the DairySim ids.
            NotifyOfPropertyChange(() => DairySimCustomerCrossReference);
            NotifyOfPropertyChange(() => DairySimCustomerCrossReferenceId);
        }
    }

    public ListCrossReferenceTable DairySimCustomerCrossReference => GetListObject<ListCrossReferenceTable>(DairySimCustomerCrossReferenceId, true);

    /// <summary>
    /// Id of the DairySim coefficient-set cross-reference table, resolved by
    /// DairySimCoefficientSetCrossReference.
    /// </summary>
    public int? DairySimCoefficientSetCrossReferenceId
    {
        get => (int?)((ITypedValue)Get(BestmixApplicationSettingKey.DairySimCoefficientSetCrossReference))?.Value;
        set
        {
            if (DairySimCoefficientSetCrossReferenceId == value) return;

            ((ITypedValue)Get(BestmixApplicationSettingKey.DairySimCoefficientSetCrossReference)).Value = value;

            NotifyOfPropertyChange(() => DairySimCoefficientSetCrossReference);
            NotifyOfPropertyChange(() => DairySimCoefficientSetCrossReferenceId);
        }
    }

    public ListCrossReferenceTable DairySimCoefficientSetCrossReference => GetListObject<ListCrossReferenceTable>(DairySimCoefficientSetCrossReferenceId, true);

    /// <summary>
    /// Id of the DairySim nutrient cross-reference table, resolved by
    /// DairySimNutrientCrossReference.
    /// </summary>
    public int? DairySimNutrientCrossReferenceId
    {
        get => (int?)((ITypedValue)Get(BestmixApplicationSettingKey.DairySimNutrientCrossReference))?.Value;
        set
        {
            if (DairySimNutrientCrossReferenceId == value) return;

            ((ITypedValue)Get(BestmixApplicationSettingKey.DairySimNutrientCrossReference)).Value = value;

            NotifyOfPropertyChange(() => DairySimNutrientCrossReference);
            NotifyOfPropertyChange(() => DairySimNutrientCrossReferenceId);
        }
    }

    public ListCrossReferenceTable DairySimNutrientCrossReference => GetListObject<ListCrossReferenceTable>(DairySimNutrientCrossReferenceId, true);

    /// <summary>
    /// Id of the DairySim input-parameter cross-reference table, stored as a nullable int under its
    /// own key like the other ids.
    /// </summary>
    public int? DairySimInputParameterCrossReferenceId
    {
        get => (int?)((ITypedValue)Get(BestmixApplicationSettingKey.DairySimInputParameterCrossReference))?.Value;
        set
        {
            if (DairySimInputParameterCrossReferenceId == value) return;

            ((ITypedValue)Get(BestmixApplicationSettingKey.DairySimInputParameterCrossReference)).Value = value;

            // Raises notifications for the list-object property and then the id, in the same order
            // as the other id setters.
            NotifyOfPropertyChange(() => DairySimInputParameterCrossReference);
            NotifyOfPropertyChange(() => DairySimInputParameterCrossReferenceId);
        }
    }

    #endregion DairySim
}
