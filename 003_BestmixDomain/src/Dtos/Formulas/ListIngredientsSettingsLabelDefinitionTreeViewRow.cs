/*
 * Row of a two-level tree for list-ingredients settings. A parent node stands for a label
 * definition with a declaration set and an optional alternative set. A child node, marked by a
 * non-null ParentId, stands for a layout component. Each id setter raises change notification for
 * every derived property built from that id: the related list object, DomainKey, UserSettingValue
 * and the display tokens. The tree position is exposed to IHierarchical through DummyHierarchyId,
 * and the display token and image are chosen by IsChildNode.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Formulas
{
    public class ListIngredientsSettingsLabelDefinitionTreeViewRow
        : OverwritableObjectWithListObjects, IHierarchical, IHasDisplayToken, IHasImage
    {
        private int? labelDefinitionId;
        private int? declarationSetId;
        private int? alternativeSetId;
        private int? layoutComponentId;

        /// <summary>
        /// Backs HierarchicalId; only the six-argument constructor or the setter gives it a value,
        /// otherwise it stays 0.
        /// </summary>
        private int dummyHierarchyId;
        private int? parentId;
        private int siblingPosition;

        private bool declarationSetIsMissingWaterIngredient;
        private string quidRuleName;

        public ListIngredientsSettingsLabelDefinitionTreeViewRow() { }

        /// <summary>
        /// Builds a parent node: ParentId stays null, so IsChildNode is false. The values go
        /// through the setters, so a null argument equals the default and raises no event.
        /// </summary>
        public ListIngredientsSettingsLabelDefinitionTreeViewRow(
            int? labelDefinitionId,
            int? declarationSetId,
            int? alternativeSetId
        )
        {
            this.LabelDefinitionId = labelDefinitionId;
            this.DeclarationSetId = declarationSetId;
            this.AlternativeSetId = alternativeSetId;
        }

        /// <summary>
        /// Builds a child node: parentId is a non-nullable int, so ParentId always gets a value and
        /// IsChildNode is true, even when it is 0.
        /// </summary>
        public ListIngredientsSettingsLabelDefinitionTreeViewRow(
            int? labelDefinitionId,
            int? declarationSetId,
            int? alternativeSetId,
            int? layoutComponentId,
            int hierarchyId,
            int parentId
        )
        {
            this.LabelDefinitionId = labelDefinitionId;
            this.DeclarationSetId = declarationSetId;
            this.AlternativeSetId = alternativeSetId;
            this.LayoutComponentId = layoutComponentId;
            this.DummyHierarchyId = hierarchyId;
            this.ParentId = parentId;
        }

        public string DomainKey
        {
            get
            {
                // Only the label definition and declaration set form this key, so the alternative
                // set and layout component setters do not notify DomainKey.
                return CreateDomainKey(
                    this.LabelDefinitionId,
                    this.DeclarationSetId
                );
            }
        }

        [JsonIgnore]
        public string UserSettingValue
        {
            get
            {
                // Joins all four ids with pipes, and a null id becomes an empty segment; ids 5, 7,
                // null, null give "5|7||".
                return $"{this.LabelDefinitionId}|{this.DeclarationSetId}"
                        + $"|{this.AlternativeSetId}|{this.LayoutComponentId}";
            }
        }

        public int? LabelDefinitionId
        {
            get { return this.labelDefinitionId; }
            set
            {
                if (this.labelDefinitionId == value)
                    return;

                this.labelDefinitionId = value;
                // Every property derived from this id is notified, including both display tokens
                // that use the label definition.
                this.NotifyOfPropertyChange("DomainKey");
                this.NotifyOfPropertyChange("UserSettingValue");
                this.NotifyOfPropertyChange("LabelDefinition");
                this.NotifyOfPropertyChange("ParentNodeDisplayToken");
                this.NotifyOfPropertyChange("DisplayToken");
                this.NotifyOfPropertyChange("LabelDefinitionId");
            }
        }

        [JsonIgnore]
        public ListLabelDefinition LabelDefinition
        {
            get { return this.GetListObject<ListLabelDefinition>(this.LabelDefinitionId); }
        }

        public int? DeclarationSetId
        {
            get { return this.declarationSetId; }
            set
            {
                if (this.declarationSetId == value)
                    return;

                this.declarationSetId = value;
                this.NotifyOfPropertyChange("DomainKey");
                this.NotifyOfPropertyChange("UserSettingValue");
                this.NotifyOfPropertyChange("DeclarationSet");
                this.NotifyOfPropertyChange("ParentNodeDisplayToken");
                this.NotifyOfPropertyChange("DisplayToken");
                this.NotifyOfPropertyChange("DeclarationSetId");
            }
        }

        [JsonIgnore]
        public ListDeclarationSet DeclarationSet
        {
            get { return this.GetListObject<ListDeclarationSet>(this.DeclarationSetId); }
        }

        public int? AlternativeSetId
        {
            get { return this.alternativeSetId; }
            set
            {
                if (this.alternativeSetId == value)
                    return;

                this.alternativeSetId = value;
                // The alternative set is not part of DomainKey, so only UserSettingValue and the
                // parent-side tokens are notified.
                this.NotifyOfPropertyChange("UserSettingValue");
                this.NotifyOfPropertyChange("AlternativeSet");
                this.NotifyOfPropertyChange("ParentNodeDisplayToken");
                this.NotifyOfPropertyChange("DisplayToken");
                this.NotifyOfPropertyChange("AlternativeSetId");
            }
        }

        [JsonIgnore]
        public ListAlternativeSet AlternativeSet
        {
            get { return this.GetListObject<ListAlternativeSet>(this.AlternativeSetId); }
        }

        public int? LayoutComponentId
        {
            get { return this.layoutComponentId; }
            set
            {
                if (this.layoutComponentId == value)
                    return;

                this.layoutComponentId = value;
                this.NotifyOfPropertyChange("UserSettingValue");
                this.NotifyOfPropertyChange("LayoutComponent");
                // Only the child-side token depends on the layout component, so
                // ParentNodeDisplayToken is not notified here.
                this.NotifyOfPropertyChange("ChildNodeDisplayToken");
                this.NotifyOfPropertyChange("DisplayToken");
                this.NotifyOfPropertyChange("LayoutComponentId");
            }
        }

        [JsonIgnore]
        public ListLayoutComponent LayoutComponent
        {
            get { return this.GetListObject<ListLayoutComponent>(this.LayoutComponentId); }
        }

        /// <summary>
        /// IHierarchical's id is simply an alias of DummyHierarchyId.
        /// </summary>
        public int HierarchicalId => DummyHierarchyId;

        public int DummyHierarchyId
        {
            get { return this.dummyHierarchyId; }
            set
            {
                if (this.dummyHierarchyId == value) return;

                this.dummyHierarchyId = value;
                NotifyOfPropertyChange(nameof(HierarchicalId));
                NotifyOfPropertyChange(nameof(DummyHierarchyId));
            }
        }

        public int? ParentId
        {
            get { return this.parentId; }
            set
            {
                if (this.parentId == value) return;

                this.parentId = value;
                // ParentId decides the node kind, so IsChildNode, DisplayToken and Image all
                // change with it.
                this.NotifyOfPropertyChange("IsChildNode");
                this.NotifyOfPropertyChange("DisplayToken");
                this.NotifyOfPropertyChange("Image");
                this.NotifyOfPropertyChange("ParentId");
            }
        }

        public int SiblingPosition
        {
            get { return this.siblingPosition; }
            set
            {
                if (this.siblingPosition == value) return;

                this.siblingPosition = value;
                this.NotifyOfPropertyChange("SiblingPosition");
            }
        }

        [JsonIgnore]
        public bool IsChildNode => ParentId.HasValue;

        /// <summary>
        /// Uses the same label token as parent rows, filled with the layout component's code and
        /// description and an empty third parameter.
        /// </summary>
        [JsonIgnore]
        public NorrorelTranslateToken ChildNodeDisplayToken =>
            BestmixToken.UILabel_ListIngredientsDeclarationLabel.WithParams(
                LayoutComponent.Code, LayoutComponent.DescriptionOrNoDescription, string.Empty);

        /// <summary>
        /// The third parameter is " - " plus the alternative set description only when
        /// AlternativeSetId has a value, otherwise an empty string.
        /// </summary>
        [JsonIgnore]
        public NorrorelTranslateToken ParentNodeDisplayToken =>
            BestmixToken.UILabel_ListIngredientsDeclarationLabel.WithParams(
                LabelDefinition.DescriptionOrNoDescription, DeclarationSet.DescriptionOrNoDescription,
                AlternativeSetId.HasValue ? " - " + AlternativeSet.DescriptionOrNoDescription : string.Empty);

        /// <summary>
        /// Child rows show the layout component text and parent rows show the label definition and
        /// sets.
        /// </summary>
        [JsonIgnore]
        public NorrorelTranslateToken DisplayToken =>
            IsChildNode
            ? ChildNodeDisplayToken
            : ParentNodeDisplayToken;

        /// <summary>
        /// The icon follows the node kind in the same way as DisplayToken.
        /// </summary>
        [JsonIgnore]
        public NorrorelImage Image =>
            IsChildNode
            ? BestmixImage.LayoutComponent
            : BestmixImage.LabelDefinition;

        public bool DeclarationSetIsMissingWaterIngredient
        {
            get { return this.declarationSetIsMissingWaterIngredient; }
            set
            {
                if (this.declarationSetIsMissingWaterIngredient == value) return;

                this.declarationSetIsMissingWaterIngredient = value;
                this.NotifyOfPropertyChange("DeclarationSetIsMissingWaterIngredient");
            }
        }

        public string QuidRuleName
        {
            get { return this.quidRuleName; }
            set
            {
                // Case-insensitive guard, so renaming "quid" to "QUID" leaves the old casing in
                // place and raises no event.
                if (string.Equals(this.quidRuleName, value, StringComparison.OrdinalIgnoreCase))
                    return;

                this.quidRuleName = value;
                this.NotifyOfPropertyChange("QuidRuleName");
            }
        }
    }
}
