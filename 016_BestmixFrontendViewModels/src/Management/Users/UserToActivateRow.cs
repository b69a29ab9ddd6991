/*
 * Wraps a list object as a row showing whether it can be activated, where the tri-state
 * CanBeActivated drives the tooltip, image and result text together and the two counters feed only
 * the positive result text.
 */
namespace Bestmix.Frontend.ViewModels.Management.Users;

using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ListObjects;

using Bestmix.Domain.TranslateTokens;

using PropertyChanged;

[AddINotifyPropertyChangedInterface]
public class UserToActivateRow(IListObject entity)
{
    public IListObject Entity { get; set; } = entity;
    public bool? CanBeActivated { get; set; }

    public NorrorelTranslateToken Tooltip
    {
        get
        {
            // Null means the row has not been evaluated yet, so the tooltip, image and result are
            // all neutral, and each of the three getters checks null before false.
            if (CanBeActivated == null)
            {
                return NorrorelTranslateToken.NullToken;
            }

            if (CanBeActivated == false)
            {
                return NorrorelTranslateToken.Errors_CannotBeDeleted;
            }

            return NorrorelTranslateToken.Errors_CanBeDeleted;
        }
    }

    public NorrorelImage Image
    {
        get
        {
            if (CanBeActivated == null)
            {
                return NorrorelImage.None;
            }

            if (CanBeActivated == false)
            {
                return NorrorelImage.Cancel;
            }

            return NorrorelImage.Ok;
        }
    }

    public string Result
    {
        get
        {
            if (CanBeActivated == null)
            {
                return string.Empty;
            }

            if (CanBeActivated == false)
            {
                // A false flag yields a fixed translated text that ignores the counters.
                return NorrorelTranslateToken.DeleteRelation_BlockingRelationsOrInsufficientPermissions.TokenTranslatedValue;
            }

            // The parameters go in cascaded-then-non-cascaded order, so 3 cascaded entities and 2
            // non-cascade relations become WithParams(3, 2) before translation.
            return BestmixToken.UiLabel_DeactivateUserRelation
                .WithParams(NumCascadedDeleteEntities, NumNonCascadeDeleteRelations)
                .TokenTranslatedValue;
        }
    }

    /// <summary>
    /// Both counts default to 0 and are read only by Result when CanBeActivated is true.
    /// </summary>
    public int NumCascadedDeleteEntities { get; set; }
    public int NumNonCascadeDeleteRelations { get; set; }
}
