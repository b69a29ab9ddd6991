/*
 * Records one change to an ingredient's claim: which claim, which field, and the old and new
 * values as text. Setters return early on equal values and otherwise raise change notifications.
 * The claim object is looked up from its id when read and is kept out of JSON.
 */
using System;
using Norrorel.Framework.Core;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.AuditTrail.Records.Ingredient;

public class AuditIngredientClaimChange : OverwritableObjectWithListObjects
{
    private int _claimId;
    private string _fieldName;
    private string _oldValue;
    private string _newValue;

    public int ClaimId
    {
        get => _claimId;
        set
        {
            if (_claimId == value)
            {
                return;
            }

            _claimId = value;
            // Claim is derived from ClaimId, so it is notified together with the id.
            NotifyOfPropertyChange(nameof(Claim));
            NotifyOfPropertyChange(nameof(ClaimId));
        }
    }

    public string FieldName
    {
        get => _fieldName;
        set
        {
            // Case-insensitive check: a change only in letter case, such as "Yes" to "yes", is
            // dropped.
            if (string.Equals(_fieldName, value, StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }

            _fieldName = value;
            NotifyOfPropertyChange(nameof(FieldName));
        }
    }

    public string OldValue
    {
        get => _oldValue;
        set
        {
            if (string.Equals(_oldValue, value, StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }

            _oldValue = value;
            NotifyOfPropertyChange(nameof(OldValue));
        }
    }

    public string NewValue
    {
        get => _newValue;
        set
        {
            if (string.Equals(_newValue, value, StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }

            _newValue = value;
            NotifyOfPropertyChange(nameof(NewValue));
        }
    }

    /// <summary>
    /// Looked up on each read from ClaimId; only the id is serialized.
    /// </summary>
    [JsonIgnore]
    public ListClaim Claim => GetListObject<ListClaim>(ClaimId, true);
}
