/*
 * Mirrors EntityLockRow field for field and adds IsSelected, so a lock row can carry a user's
 * selection. The id, optional parent id and sibling position still place each row in a hierarchy.
 */
using System;
using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using JetBrains.Annotations;
using PropertyChanged;

namespace Bestmix.Frontend.ViewModels.Common.MultiUserDataControl
{
    /// <summary>
    /// As in EntityLockRow, Fody weaves change notification into every auto-property setter.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class EntityLockSelectionRow : INotifyPropertyChanged, IHierarchical
    {
        /// <summary>
        /// The only member EntityLockRow lacks; toggling it raises PropertyChanged like the other
        /// setters.
        /// </summary>
        public bool IsSelected { get; set; }
        public int? GroupId { get; set; }
        public NorrorelTranslateToken ByAction { get; set; }
        public string ByUser { get; set; }
        public DateTime? LockingDateLocal { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        public string ExtendedDescription { get; set; }
        public string SiteDescription { get; set; }
        public string CustomerDescription { get; set; }
        public int? Version { get; set; }
        public string DomainTypeName { get; set; }
        public string DimensionCode { get; set; }
        public int HierarchicalId { get; set; }
        [DependsOn(nameof(HasParentId))]
        public int? ParentId { get; set; }
        public int SiblingPosition { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Read by bindings, not by code; false when ParentId is null.
        /// </summary>
        [UsedImplicitly]
        public bool HasParentId => ParentId.HasValue;
    }
}
