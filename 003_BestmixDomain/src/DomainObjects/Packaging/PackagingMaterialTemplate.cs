/*
 * Defines the template a packaging material refers to, holding its parameter selections, packaging
 * property selections and a settings object, each persisted under its own mapping id. The
 * constructor fills all three, so a new template does not start with null members. Each setter
 * skips values that Equals reports as unchanged and otherwise announces only its own property. The
 * domain key is taken from the code and the security key from the folder alone.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Packaging;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using System.ComponentModel;
using Norrorel.Framework.DomainObjects.System;
using Bestmix.Domain.DomainConstants;

namespace Bestmix.Domain.DomainObjects.Packaging
{
    public class PackagingMaterialTemplate : DomainObjectWithCodeDescFolder, IHasParameterSelectionValues, IHasPackagingPropertySelection
    {
        private ParameterSelectionValueCollection _parameterSelections;
        private IngredientTemplateSettings _templateSettings;
        private PackagingPropertySelectionValueCollection _packagingPropertySelections;

        public PackagingMaterialTemplate()
        {
            ParameterSelections = new ParameterSelectionValueCollection();
            TemplateSettings = new IngredientTemplateSettings();
            PackagingPropertySelections = new PackagingPropertySelectionValueCollection();
        }

        [Newtonsoft.Json.JsonIgnore]
        public override string DomainKey
        {
            get
            {
                return OverwritableObject.CreateDomainKey(Code);
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public override string SecurityKey
        {
            get
            {
                // No template id enters this key, unlike PackagingMaterial's; only FolderId is
                // used.
                return OverwritableObject.CreateSecurityKey(FolderId);
            }
        }

        /// <summary>
        /// Overridden only to attach attributes; Browsable(false) hides it from property grids that
        /// honour System.ComponentModel, and both accessors pass straight through to the base.
        /// </summary>
        [ProtectedField, RequiredField, DatabaseField, AlwaysAvailableField]
        [FieldToken("Field_Folder")]
        [ReadOnlyForExistingEntity]
        [Browsable(false)]
        public override int FolderId
        {
            get
            {
                return base.FolderId;
            }
            set { base.FolderId = value; }
        }

        [DatabaseField, RefMapId(RefMappingIdentifier.PackagingMaterialTemplateParameterSelections)]
        public ParameterSelectionValueCollection ParameterSelections
        {
            get
            {
                return this._parameterSelections;
            }
            set
            {
                // Because the static Equals also handles null, assigning null here neither throws
                // nor notifies when the current value is already null.
                if (Equals(this._parameterSelections, value))
                    return;
                this._parameterSelections = value;
                NotifyOfPropertyChange(nameof(ParameterSelections));
            }
        }

        [DatabaseField, RefMapId(RefMappingIdentifier.PackagingMaterialTemplateSettings)]
        public IngredientTemplateSettings TemplateSettings
        {
            get
            {
                return this._templateSettings;
            }
            set
            {
                // An incoming settings object that Equals reports as equal is discarded and the
                // existing instance kept, so references held elsewhere stay valid.
                if (Equals(this._templateSettings, value))
                    return;
                this._templateSettings = value;
                NotifyOfPropertyChange(nameof(TemplateSettings));
            }
        }

        [DatabaseField, RefMapId(RefMappingIdentifier.PackagingMaterialTemplatePackagingPropertySelections)]
        public PackagingPropertySelectionValueCollection PackagingPropertySelections
        {
            get
            {
                return this._packagingPropertySelections;
            }
            set
            {
                // Same change test as the other collections: identical or equal values cause no
                // notification.
                if (Equals(this._packagingPropertySelections, value))
                    return;
                this._packagingPropertySelections = value;
                NotifyOfPropertyChange(nameof(PackagingPropertySelections));
            }
        }
    }
}
