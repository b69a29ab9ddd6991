/*
 * Wraps one IngredientSiteOrigin for display in a list row and adds a read-only flag, raising
 * change notifications when either value changes. Change tracking works by comparing JSON:
 * SetSnapshot stores the row's current JSON, and HasPendingChanges serialises the row again and
 * compares the two strings. Both serialised properties use short JSON names, so changing the
 * read-only flag also counts as a pending change.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainObjects.Ingredients;
using JsonIgnoreAttribute = Newtonsoft.Json.JsonIgnoreAttribute;
using JsonPropertyAttribute = Newtonsoft.Json.JsonPropertyAttribute;

namespace Bestmix.Domain.Dtos.Ingredients
{
    public class IngredientSiteOriginAssignmentRow : OverwritableObject
        , IMetaModelObject
    {
        /// <summary>
        /// JSON taken by SetSnapshot; it is null until that method runs.
        /// </summary>
        private string? _originalSnapshot;

        /// <summary>
        /// Call this after loading or saving so that HasPendingChanges starts from the current
        /// state.
        /// </summary>
        public void SetSnapshot()
        {
            _originalSnapshot = this.ToJson();
        }

        /// <summary>
        /// Serialises the whole row on every read, so the cost grows with the size of the wrapped
        /// origin. Any difference in serialised property values counts as a change.
        /// </summary>
        [JsonIgnore]
        public bool HasPendingChanges => _originalSnapshot != this.ToJson();

        /// <summary>
        /// Leaves IngredientOrigin unset, so it must be assigned before UpdateDisplayValue is
        /// called or the origin is read.
        /// </summary>
        public IngredientSiteOriginAssignmentRow()
        {
        }

        public IngredientSiteOriginAssignmentRow(IngredientSiteOrigin ingredientOrigin)
        {
            IngredientOrigin = ingredientOrigin;
        }

        /// <summary>
        /// Backing field for IsReadOnly; it starts as false.
        /// </summary>
        private bool _isReadOnly;
        /// <summary>
        /// Stored under the short JSON key "IR".
        /// </summary>
        [JsonPropertyAttribute("IR")]
        public bool IsReadOnly
        {
            get => _isReadOnly;
            set
            {
                // Returns early when the value is unchanged, so no redundant notification is
                // raised.
                if (_isReadOnly == value) return;
                _isReadOnly = value;
                NotifyOfPropertyChange(nameof(IsReadOnly));
            }
        }

        /// <summary>
        /// Marked non-null with null! but stays null until the constructor or the setter assigns
        /// it.
        /// </summary>
        private IngredientSiteOrigin _ingredientOrigin = null!;
        /// <summary>
        /// Stored under the short JSON key "IO", so the whole origin is part of the snapshot
        /// compared by HasPendingChanges.
        /// </summary>
        [JsonPropertyAttribute("IO")]
        public IngredientSiteOrigin IngredientOrigin
        {
            get => _ingredientOrigin;
            set
            {
                // Uses the origin's own Equals, so an equal origin given as a different instance
                // is ignored.
                if (Equals(_ingredientOrigin, value)) return;
                _ingredientOrigin = value;
                NotifyOfPropertyChange(nameof(IngredientOrigin));
            }
        }

        /// <summary>
        /// Raises a DisplayValue change on the wrapped origin itself, so views bound to it re-read
        /// the text. This throws if IngredientOrigin has not been set.
        /// </summary>
        public void UpdateDisplayValue()
        {
            IngredientOrigin.NotifyOfPropertyChange(nameof(IngredientOrigin.DisplayValue));
        }
    }
}
