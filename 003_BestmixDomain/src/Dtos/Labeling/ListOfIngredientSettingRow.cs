/*
 * Holds one row of a list-of-ingredients setting that links a label definition, a declaration set,
 * an optional alternative set and a layout component by id. Each id setter ignores an unchanged
 * value, stores the new id and then raises change notifications for the matching looked-up object,
 * its description and the id itself, so anything bound to any of the three refreshes. The
 * looked-up objects and descriptions are resolved on every read through GetListObject from the
 * base class and are excluded from JSON, so of this class's own members only the ids and
 * IsSelected are written. SaveIsEnabled mirrors DeclarationSetAlreadyUsed.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Domain.Dtos.Labeling
{
    public class ListOfIngredientSettingRow : OverwritableObjectWithListObjects
    {
        private bool isSelected;
        private int declarationSetId;
        private int? alternativeSetId;
        private int labelDefinitionId;
        private int layoutComponentId;
        private bool declarationSetAlreadyUsed;

        /// <summary>
        /// Leaves all ids at 0, AlternativeSetId null and both flags false.
        /// </summary>
        public ListOfIngredientSettingRow() : base()
        {
        }
        /// <summary>
        /// Chains to the parameterless constructor and then assigns through the properties, so each
        /// non-default id raises its change notifications. An id of 0, or a null alternative set,
        /// hits the equality guard and raises none.
        /// </summary>
        public ListOfIngredientSettingRow(int labelDefinitionId, int declarationSetId, int? alternativeSetId, int layoutComponentId) : this()
        {
            LabelDefinitionId = labelDefinitionId;
            DeclarationSetId = declarationSetId;
            AlternativeSetId = alternativeSetId;
            LayoutComponentId = layoutComponentId;
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                // Setting the same value again raises no notification.
                if (isSelected == value) return;
                isSelected = value;
                NotifyOfPropertyChange(nameof(IsSelected));
            }
        }

        public int DeclarationSetId
        {
            get => declarationSetId;
            set
            {
                if (declarationSetId == value) return;
                declarationSetId = value;
                // The derived properties are notified before the id itself. All three read the new
                // value, because the field is stored first.
                NotifyOfPropertyChange(nameof(DeclarationSet));
                NotifyOfPropertyChange(nameof(DeclarationSetDescription));
                NotifyOfPropertyChange(nameof(DeclarationSetId));
            }
        }
        [Newtonsoft.Json.JsonIgnore]
        public ListDeclarationSet DeclarationSet
        {
            // Looked up again on every read rather than cached, so it follows DeclarationSetId as
            // soon as the id changes.
            get { return GetListObject<ListDeclarationSet>(DeclarationSetId, true); }
        }
        [Newtonsoft.Json.JsonIgnore]
        public string DeclarationSetDescription
        {
            // Null when the lookup returns no object, because of the null-conditional access.
            get { return DeclarationSet?.DescriptionOrNoDescription; }
        }

        public int? AlternativeSetId
        {
            get => alternativeSetId;
            set
            {
                // Lifted comparison on int?: null equals null, and null compared with any number
                // counts as a change.
                if (alternativeSetId == value) return;
                alternativeSetId = value;
                NotifyOfPropertyChange(nameof(AlternativeSet));
                NotifyOfPropertyChange(nameof(AlternativeSetDescription));
                NotifyOfPropertyChange(nameof(AlternativeSetId));
            }
        }
        [Newtonsoft.Json.JsonIgnore]
        public ListAlternativeSet AlternativeSet
        {
            get { return GetListObject<ListAlternativeSet>(AlternativeSetId, true); }
        }
        [Newtonsoft.Json.JsonIgnore]
        public string AlternativeSetDescription
        {
            get { return AlternativeSet?.DescriptionOrNoDescription; }
        }

        public int LabelDefinitionId
        {
            get => labelDefinitionId;
            set
            {
                if (labelDefinitionId == value) return;
                labelDefinitionId = value;
                NotifyOfPropertyChange(nameof(LabelDefinition));
                NotifyOfPropertyChange(nameof(LabelDefinitionDescription));
                NotifyOfPropertyChange(nameof(LabelDefinitionId));
            }
        }
        [Newtonsoft.Json.JsonIgnore]
        public ListLabelDefinition LabelDefinition
        {
            get { return GetListObject<ListLabelDefinition>(LabelDefinitionId, true); }
        }
        [Newtonsoft.Json.JsonIgnore]
        public string LabelDefinitionDescription
        {
            get { return LabelDefinition?.DescriptionOrNoDescription; }
        }

        public int LayoutComponentId
        {
            get => layoutComponentId;
            set
            {
                if (layoutComponentId == value) return;
                layoutComponentId = value;
                NotifyOfPropertyChange(nameof(LayoutComponent));
                NotifyOfPropertyChange(nameof(LayoutComponentDescription));
                NotifyOfPropertyChange(nameof(LayoutComponentId));
            }
        }
        [Newtonsoft.Json.JsonIgnore]
        public ListLayoutComponent LayoutComponent
        {
            get { return GetListObject<ListLayoutComponent>(LayoutComponentId, true); }
        }
        [Newtonsoft.Json.JsonIgnore]
        public string LayoutComponentDescription
        {
            get { return LayoutComponent?.DescriptionOrNoDescription; }
        }

        /// <summary>
        /// Has no field of its own and always equals DeclarationSetAlreadyUsed, so the setter of
        /// that property raises the SaveIsEnabled notification.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool SaveIsEnabled
        {
            get { return DeclarationSetAlreadyUsed; }
        }

        [Newtonsoft.Json.JsonIgnore]
        public bool DeclarationSetAlreadyUsed
        {
            get => declarationSetAlreadyUsed;
            set
            {
                if (declarationSetAlreadyUsed == value) return;
                declarationSetAlreadyUsed = value;
                NotifyOfPropertyChange(nameof(SaveIsEnabled));
                NotifyOfPropertyChange(nameof(DeclarationSetAlreadyUsed));
            }
        }
    }
}
