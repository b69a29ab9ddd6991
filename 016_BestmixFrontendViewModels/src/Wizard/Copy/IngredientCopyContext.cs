/*
 * Copy context for ingredients that passes the selective-copy flag to the base and clones the
 * target into BackupEntity at construction. It starts with an empty, non-null list of ingredient
 * selection items, and it exposes a refresh flag. Both raise change notification when replaced.
 */
using Norrorel.Framework.DomainObjectInterfaces;
namespace Bestmix.Frontend.ViewModels.Wizard.Copy
{
    public class IngredientCopyContext<TDomainObject>: CopyContext<TDomainObject> where TDomainObject : class, IDomainObject
    {
        public IngredientCopyContext(Norrorel.Framework.ListObjects.IListObject sourceEntity, TDomainObject targetEntity, Norrorel.Framework.DomainObjectInterfaces.ICopyArgument copyIngredientArgument, CopyMethod copyMethod, bool isSelectiveCopy) : base(sourceEntity, targetEntity, copyIngredientArgument, copyMethod, isSelectiveCopy: isSelectiveCopy)
        {
            // The snapshot is taken before any wizard page edits the target, so it keeps the
            // target's original state.
            BackupEntity = Norrorel.Framework.Cloning.NorrorelCloner.Clone(targetEntity);
            // Assigned through the setter, so the list is never null at start and bindings are
            // notified.
            IngredientSelectionItems = new List<Domain.Dtos.Copy.IngredientSelectionItem>();
        }

        private bool _refreshTargetEntity;

        public bool RefreshTargetEntity
        {
            get { return _refreshTargetEntity; }
            set
            {
                if (_refreshTargetEntity == value) return;
                _refreshTargetEntity = value;
                OnPropertyChanged();
            }
        }

        private List<Domain.Dtos.Copy.IngredientSelectionItem> _ingredientSelectionItems;

        public List<Domain.Dtos.Copy.IngredientSelectionItem> IngredientSelectionItems
        {
            get { return _ingredientSelectionItems; }
            set
            {
                // Reference comparison: changes inside the current list raise no notification.
                if (Equals(_ingredientSelectionItems, value)) return;
                _ingredientSelectionItems = value;
                OnPropertyChanged();
            }
        }
    }
}
