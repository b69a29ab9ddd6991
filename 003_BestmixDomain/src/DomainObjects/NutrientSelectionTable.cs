using Bestmix.Domain.TranslateTokens;
namespace Bestmix.Domain.DomainObjects;

using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Blobs;
using DomainObjectInterfaces;
using Newtonsoft.Json;
using ListObjects;

/// <summary>
/// The NutrientSelectionTable.
/// </summary>
public sealed class NutrientSelectionTable : DomainObjectWithCodeDescFolder, IHasIsPrivate, IHasNutrientSelections
{
	/// <summary>
	/// A null UserId marks the table as public; a value makes it private to that user.
	/// </summary>
	private int? _userId;
	private NutrientSelectionValueCollection _nutrientSelectionValues;

	/// <summary>
	/// Creates a new instance of the <see cref="NutrientSelectionTable"/> class.
	/// </summary>
	public NutrientSelectionTable()
	{
		NutrientSelectionValues = new NutrientSelectionValueCollection();
	}

	/// <summary>
	/// Gets the DomainKey.
	/// </summary>
	[JsonIgnore]
	public override string DomainKey => CreateDomainKey(Code, UserId);

	/// <summary>
	/// Gets the SecurityKey.
	/// </summary>
	[JsonIgnore]
	public override string SecurityKey => CreateSecurityKey(FolderId, UserId);

	/// <summary>
	/// Gets or sets the UserId.
	/// </summary>
	[DomainKeyField(2)]
	[ProtectedField]
	[DatabaseField]
	[AlwaysAvailableField]
	public int? UserId
	{
		get => _userId;
		set
		{
			if (Equals(_userId, value)) return;

			_userId = value;

			// DomainKey and SecurityKey both include UserId, so they are raised first, before the
			// user-dependent flags.
			NotifyOfPropertyChange(() => DomainKey);
			NotifyOfPropertyChange(() => SecurityKey);

			NotifyOfPropertyChange(() => User);
			// IsPrivate and IsPublic follow from UserId.HasValue and are raised with it.
			NotifyOfPropertyChange(() => IsPrivate);
			NotifyOfPropertyChange(() => IsPublic);
			NotifyOfPropertyChange(() => UserId);
		}
	}

	/// <summary>
	/// Gets or sets the NutrientSelectionValues.
	/// </summary>
	[DatabaseField]
	[RefMapId(69)]
	public NutrientSelectionValueCollection NutrientSelectionValues
	{
		get => _nutrientSelectionValues;
		set
		{
			if (Equals(_nutrientSelectionValues, value)) return;

			_nutrientSelectionValues = value;
			NotifyOfPropertyChange(() => NutrientSelectionValues);
		}
	}

	/// <summary>
	/// Gets the User.
	/// </summary>
	[JsonIgnore]
	public ListUser User => GetListObject<ListUser>(UserId, true);

	/// <summary>
	/// Gets IsPrivate.
	/// </summary>
	[JsonIgnore]
	public bool IsPrivate => UserId.HasValue;

	/// <summary>
	/// Gets the IsPublic.
	/// </summary>
	[JsonIgnore]
	[FieldToken(nameof(BestmixToken.Field_Public))]
	[OverviewField(10)]
	public bool IsPublic => !IsPrivate;
}
