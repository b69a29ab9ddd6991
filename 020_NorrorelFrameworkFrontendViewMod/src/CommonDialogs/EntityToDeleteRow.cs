/*
 * Holds one entity listed for deletion together with the outcome of a deletion check. It turns
 * that nullable outcome into a tooltip token, an image and a translated result text for display.
 * Setting CanBeDeleted or either count raises change notifications for the properties computed
 * from them, so bound views refresh. A null outcome means no check has run yet, and it yields the
 * null token, no image and an empty string.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Norrorel.Framework.Frontend.ViewModels.CommonDialogs
{
    public class EntityToDeleteRow : INotifyPropertyChanged
    {
        private Norrorel.Framework.ListObjects.IListObject _entity;
        /// <summary>
        /// Three states: null until a check has run, true when the entity may be deleted, false
        /// when it is blocked.
        /// </summary>
        private bool? _canBeDeleted;
        private int _numCascadedDeleteEntities;
        private int _numNonCascadeDeleteRelations;

        public EntityToDeleteRow(Norrorel.Framework.ListObjects.IListObject entity)
        {
            Entity = entity;
        }

        public Norrorel.Framework.ListObjects.IListObject Entity
        {
            get => _entity;

            set
            {
                // The equality check skips the notification when the same entity is assigned
                // again.
                if (Equals(_entity, value))
                    return;

                _entity = value;
                OnPropertyChanged();
            }
        }

        public bool? CanBeDeleted
        {
            get => _canBeDeleted;

            set
            {
                if (Equals(_canBeDeleted, value))
                    return;

                _canBeDeleted = value;
                // Tooltip, Image and Result have no fields of their own and are computed from this
                // value, so each must be announced here or bindings keep showing the old state.
                OnPropertyChanged(nameof(Tooltip));
                OnPropertyChanged(nameof(Image));
                OnPropertyChanged(nameof(Result));
                OnPropertyChanged();
            }
        }

        public Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken Tooltip
        {
            get
            {
                if (!CanBeDeleted.HasValue)
                    return Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken.NullToken;

                return CanBeDeleted.Value
                    ? Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken.Errors_CanBeDeleted
                    : Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken.Errors_CannotBeDeleted;
            }
        }

        public Norrorel.Framework.NorrorelEnums.NorrorelImage Image
        {
            get
            {
                if (!CanBeDeleted.HasValue)
                    return Norrorel.Framework.NorrorelEnums.NorrorelImage.None;
                if (!CanBeDeleted.Value)
                    return Norrorel.Framework.NorrorelEnums.NorrorelImage.Cancel;
                return Norrorel.Framework.NorrorelEnums.NorrorelImage.Ok;
            }
        }

        public string Result
        {
            get
            {
                string returnValue;
                // Comparing the nullable against true and false separately sends null to the
                // empty-string branch. The counts are used only in the deletable case, e.g. 3
                // cascaded entities and 2 relations become the two parameters of the translated
                // text.
                if (CanBeDeleted == true)
                    returnValue = Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken.DeleteRelation_DeleteItemsAndRelations.WithParams(NumCascadedDeleteEntities, NumNonCascadeDeleteRelations).TokenTranslatedValue;
                else if (CanBeDeleted == false)
                    returnValue = Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken.DeleteRelation_BlockingRelationsOrInsufficientPermissions.TokenTranslatedValue;
                else
                    returnValue = string.Empty;
                return returnValue;
            }
        }

        public int NumCascadedDeleteEntities
        {
            get => _numCascadedDeleteEntities;

            set
            {
                if (_numCascadedDeleteEntities == value)
                    return;

                _numCascadedDeleteEntities = value;
                // Result embeds this count, so it is announced again; Tooltip and Image do not
                // depend on it.
                OnPropertyChanged(nameof(Result));
                OnPropertyChanged();
            }
        }

        public int NumNonCascadeDeleteRelations
        {
            get => _numNonCascadeDeleteRelations;

            set
            {
                if (_numNonCascadeDeleteRelations == value)
                    return;

                _numNonCascadeDeleteRelations = value;
                // Same as the cascaded count: only Result reads this value.
                OnPropertyChanged(nameof(Result));
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name when no argument is given, so
        /// setters can call this with no arguments.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
