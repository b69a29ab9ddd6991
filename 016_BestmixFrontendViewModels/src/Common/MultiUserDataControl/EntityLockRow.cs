/*
 * Represents one entity lock as a bindable row. It holds who locked the entity, the action and
 * local time, and descriptive fields of the locked entity. An id, an optional parent id and a
 * sibling position place the row in a hierarchy.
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
    /// Fody PropertyChanged weaves the auto-property setters to raise PropertyChanged, so plain
    /// setters still notify bindings.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class EntityLockRow : INotifyPropertyChanged, IHierarchical
    {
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
        /// Computed from ParentId with no setter of its own; false marks a row with no parent.
        /// </summary>
        [UsedImplicitly]
        public bool HasParentId => ParentId.HasValue;
    }
}
