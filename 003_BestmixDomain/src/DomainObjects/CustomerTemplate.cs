/*
 * Holds a customer template's settings and its several value collections, each marked as a
 * database field with its own RefMapId. The constructor fills every one of these properties with a
 * fresh empty instance, so a newly built template never exposes a null collection. Each setter
 * returns early when the new value equals the current one; otherwise it stores the value and
 * notifies the property's name. Derived members are notified together with their source, because
 * DomainKey, SecurityKey and ParameterValues are recomputed on every read.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.AttributesExtensions;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.CustomerTemplate;
using Bestmix.Domain.DomainObjectInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.ListObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Utilities;
using Newtonsoft.Json;
using ComponentModel = System.ComponentModel;

namespace Bestmix.Domain.DomainObjects
{
	[Root]
	[Subdomain(ApplicationRootSubdomain.Values)]
	[History(HistoryType.CreatedModified)]
	[Clone]
	[Compare]
	[Remark]
	[RootDisplayName("Title_CustomerTemplate")]
	[Credential("Role_CustomerTemplate_Edit")]
	[DomainObjectEnablement(DomainObjectEnablementType.BeforeUserRoleDefinition)]
	[PropertyMaxClusterOrder(310000)]
	public sealed class CustomerTemplate : DomainObjectWithCodeDescFolder, IHasParameterValues
	{
		/// <summary>
		/// Rebuilt from Code on every read and kept out of JSON output, so it always reflects the
		/// current code.
		/// </summary>
		[JsonIgnore]
		public override string DomainKey => CreateDomainKey(Code);

		/// <summary>
		/// Computed from FolderId, which is why the FolderId setter notifies SecurityKey.
		/// </summary>
		[JsonIgnore]
		public override string SecurityKey => CreateSecurityKey(FolderId);

		[ComponentModel.Browsable(false)]
		[ProtectedField]
		[ReadOnlyForExistingEntity]
		[RequiredField]
		[DatabaseField]
		[AlwaysAvailableField]
		[FieldToken("Field_Folder")]
		public override int FolderId
		{
			get => base.FolderId;
			set {
				// Assigning the folder it already has raises no notifications at all.
				if (FolderId == value) return;
				base.FolderId = value;
				// The name is a string literal rather than nameof, so a rename of SecurityKey
				// would not update it.
				NotifyOfPropertyChange("SecurityKey");
			}
		}

		private Blobs.CustomerTemplateSettings _templateSettings;

		/// <summary>
		/// Constructor
		/// </summary>
		public CustomerTemplate()
		{
			// The backing fields start out null, so Equals fails for each of these assignments and
			// every setter stores its value and notifies.
			TemplateSettings = new CustomerTemplateSettings();
			ParameterValuesCustomerExtended = new CustomerTemplateParameterValueCollection();
			LocationsParameterValues = new ParameterValueCollection();
			ModelAnimalGroups = new ModelAnimalGroupValueCollection();
			ModelAnimalGroupsParameterValues = new ModelAnimalGroupParameterValueCollection();
			LivestockParameterValues = new CustomerTemplateLivestockData();
		}

		/// <summary>
		/// Settings
		/// </summary>
		[DatabaseField]
		[RefMapId(109)]
		public Blobs.CustomerTemplateSettings TemplateSettings
		{
			get => _templateSettings;
			set {
				// Static object.Equals accepts null on either side and otherwise defers to the
				// value's own Equals.
				if (Equals(_templateSettings, value)) return;
				_templateSettings = value;
				NotifyOfPropertyChange(nameof(TemplateSettings));
			}
		}

		private CustomerTemplateParameterValueCollection _parameterValues;

		/// <summary>
		/// Template values for <see cref="Parameter"/>
		/// </summary>
		[DatabaseField]
		[RefMapId(117)]
		public CustomerTemplateParameterValueCollection ParameterValuesCustomerExtended
		{
			get => _parameterValues;
			set {
				if (Equals(_parameterValues, value)) return;
				_parameterValues = value;
				// ParameterValues is read through this collection, so both names are notified
				// whenever it is replaced.
				NotifyOfPropertyChange(nameof(ParameterValues));
				NotifyOfPropertyChange(nameof(ParameterValuesCustomerExtended));
			}
		}
		/// <summary>
		/// Reads BaseCollection from the current ParameterValuesCustomerExtended, so this needs
		/// that property to be non-null and always follows the collection assigned last.
		/// </summary>
		[JsonIgnore]
		public ParameterValueCollection ParameterValues => ParameterValuesCustomerExtended.BaseCollection;

		/// <summary>
		/// Fixed at true and excluded from JSON.
		/// </summary>
		[JsonIgnore]
		public bool ShowParameterUnitField => true;

		private ParameterValueCollection _locationsParameterValues;

		/// <summary>
		/// Values for template <see cref="Parameter"/>s
		/// </summary>
		[DatabaseField]
		[RefMapId(46)]
		public ParameterValueCollection LocationsParameterValues
		{
			get => _locationsParameterValues;
			set {
				if (Equals(_locationsParameterValues, value)) return;
				_locationsParameterValues = value;
				NotifyOfPropertyChange(nameof(LocationsParameterValues));
			}
		}

		private ModelAnimalGroupValueCollection _modelAnimalGroups;

		/// <summary>
		/// Template values for <see cref="Bestmix.Domain.DomainObjects.ModelAnimalGroup"/>
		/// </summary>
		[DatabaseField]
		[RefMapId(118)]
		public ModelAnimalGroupValueCollection ModelAnimalGroups
		{
			get => _modelAnimalGroups;
			set {
				if (Equals(_modelAnimalGroups, value)) return;
				_modelAnimalGroups = value;
				NotifyOfPropertyChange(nameof(ModelAnimalGroups));
			}
		}

		private ModelAnimalGroupParameterValueCollection _modelAnimalGroupParameterValues;

		/// <summary>
		/// Template values for <see cref="Parameter"/>s at <see cref="Bestmix.Domain.DomainObjects.ModelAnimalGroup"/>-level
		/// </summary>
		[DatabaseField]
		[RefMapId(119)]
		public ModelAnimalGroupParameterValueCollection ModelAnimalGroupsParameterValues
		{
			get => _modelAnimalGroupParameterValues;
			set {
				if (Equals(_modelAnimalGroupParameterValues, value)) return;
				_modelAnimalGroupParameterValues = value;
				NotifyOfPropertyChange(nameof(ModelAnimalGroupsParameterValues));
			}
		}

		private CustomerTemplateLivestockData _customerTemplateLivestockData;

		/// <summary>
		/// Backed by _customerTemplateLivestockData and given an empty
		/// CustomerTemplateLivestockData by the constructor.
		/// </summary>
		[DatabaseField]
		[RefMapId(120)]
		public CustomerTemplateLivestockData LivestockParameterValues
		{
			get => _customerTemplateLivestockData;
			set {
				if (Equals(_customerTemplateLivestockData, value)) return;
				_customerTemplateLivestockData = value;
				NotifyOfPropertyChange(nameof(LivestockParameterValues));
			}
		}
	}
}
