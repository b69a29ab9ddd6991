/*
 * Row models for a hierarchical tree of functional permissions. An abstract base holds tree
 * position (id, parent id, sibling position), image and tooltip, and raises PropertyChanged only
 * when a value really changes. A category row keeps its own name and selection flag. A permission
 * row takes its selection, display text and description from a wrapped FunctionPermission.
 * DisplayToken, DisplayValue and Description are computed on each read, so they follow their
 * sources without being stored.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs.Common;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.Frontend.ViewModels.Dtos
{
    public abstract class FunctionalRow : IHierarchical, IHasImage, IHasDisplayValue, INotifyPropertyChanged
    {
        private int _hierarchicalId;
        private int? _parentId;
        private int _siblingPosition;
        private NorrorelImage _image;
        private NorrorelTranslateToken _imageTooltip;

        public int HierarchicalId
        {
            get => _hierarchicalId;
            set
            {
                // Equal values return early, so bindings get no redundant PropertyChanged events;
                // every setter in this file follows the same pattern.
                if (_hierarchicalId == value)
                    return;
                _hierarchicalId = value;
                NotifyOfPropertyChange();
            }
        }

        public int? ParentId
        {
            get => _parentId;
            set
            {
                if (_parentId == value)
                    return;
                _parentId = value;
                NotifyOfPropertyChange();
            }
        }

        public int SiblingPosition
        {
            get => _siblingPosition;
            set
            {
                if (_siblingPosition == value)
                    return;
                _siblingPosition = value;
                NotifyOfPropertyChange();
            }
        }

        public NorrorelImage Image
        {
            get => _image;
            set
            {
                // Object.Equals(a, b) tolerates null on either side, so setting or clearing the
                // image from null never throws.
                if (Equals(_image, value))
                    return;
                _image = value;
                NotifyOfPropertyChange();
            }
        }

        public NorrorelTranslateToken ImageTooltip
        {
            get => _imageTooltip;
            set
            {
                if (Equals(_imageTooltip, value))
                    return;
                _imageTooltip = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// A fresh token is built from the current DisplayValue on every read, and no change
        /// notification is raised for it.
        /// </summary>
        public NorrorelTranslateToken DisplayToken => NorrorelTranslateToken.FromText(DisplayValue);

        public abstract bool IsSelected { get; set; }
        public abstract string DisplayValue { get; }
        public abstract string Description { get; }

        protected FunctionalRow()
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters can call this with no
        /// argument; code that notifies about other properties passes the name explicitly.
        /// </summary>
        protected void NotifyOfPropertyChange([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Selection is stored locally here, unlike the permission row.
    /// </summary>
    public class FunctionalCategoryRow : FunctionalRow
    {
        private readonly string _categoryName;
        private bool _isSelected;

        /// <summary>
        /// The properties are assigned through their setters, but no handler can be attached yet,
        /// so these events reach no one. SiblingPosition is not set and stays 0.
        /// </summary>
        public FunctionalCategoryRow(int id, int? parentId, string categoryName, NorrorelImage image)
        {
            _categoryName = categoryName;
            HierarchicalId = id;
            ParentId = parentId;
            Image = image;
        }

        public override string DisplayValue => _categoryName;
        /// <summary>
        /// Categories have no description and return an empty string rather than null.
        /// </summary>
        public override string Description => string.Empty;

        public override bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value)
                    return;
                _isSelected = value;
                NotifyOfPropertyChange();
            }
        }
    }

    public class FunctionalPermissionRow : FunctionalRow
    {
        private FunctionPermission _permission;
        private NorrorelDomainType _forDomainType;

        public FunctionalPermissionRow(int id, int? parentid, FunctionPermission permission, NorrorelImage image, 
            NorrorelDomainType forDomainType)
        {
            Permission = permission;
            HierarchicalId = id;
            // Sibling order is taken from the id, so siblings sort in id order.
            SiblingPosition = id;
            ParentId = parentid;
            Image = image;
            ForDomainType = forDomainType;
        }

        public FunctionPermission Permission
        {
            get => _permission;
            set
            {
                if (Equals(_permission, value))
                    return;
                _permission = value;
                // DisplayValue, Description and IsSelected are all read from Permission, so
                // replacing it must refresh each of them as well as Permission itself.
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(Description));
                NotifyOfPropertyChange(nameof(IsSelected));
                NotifyOfPropertyChange(nameof(Permission));
            }
        }

        public NorrorelDomainType ForDomainType
        {
            get => _forDomainType;
            set
            {
                if (Equals(_forDomainType, value))
                    return;
                _forDomainType = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Text and tooltip come from the translate token of the permission's enum, so they change
        /// only when Permission is replaced.
        /// </summary>
        public override string DisplayValue => Permission.Enum.TranslateToken.TokenTranslatedValue;
        public override string Description => Permission.Enum.TranslateToken.TokenTranslatedTooltip;
        /// <summary>
        /// The selection state is Permission.Allowed.
        /// </summary>
        public override bool IsSelected
        {
            // The state lives on the permission object. Setting IsSelected writes Allowed directly
            // and raises no PropertyChanged from this row.
            get => Permission.Allowed;
            set => Permission.Allowed = value;
        }
    }
}
