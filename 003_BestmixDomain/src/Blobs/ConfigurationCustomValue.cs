using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Newtonsoft.Json;
using Attr = Norrorel.Framework.Attributes;

namespace Bestmix.Domain.Blobs
{
	/// <summary>
	/// Contains a single custom value combined with TokenName.
	/// Both fields Editable and Invisible used to be saved in LongConfiguration instead of Blobfield.CustomValue. 
	/// </summary>
	public class ConfigurationCustomValue : BlobValue
	{
		#region Properties

		/// <summary>
		/// The domain key is built from TokenName only, so two custom values with the same token
		/// share a key regardless of Value.
		/// </summary>
		[JsonIgnore]
		public override string DomainKey => CreateDomainKey(TokenName);

		/// <summary>
		/// Gets or sets the name representing the custom macro value.
		/// </summary>
		[JsonProperty("Token")]
		[RequiredField]
		[Attr.DatabaseField]
		[Attr.FieldToken("Field_Token"), DomainKeyField(1)]
		public string TokenName
		{
			get => _TokenName;
			set
			{
				// Ordinal comparison, so names differing only in case count as different tokens
				// and do raise change notifications.
				if (string.Equals(_TokenName, value, StringComparison.Ordinal))
					return;

				_TokenName = value;

				// DomainKey and Token are computed from TokenName, so their change notices must be
				// raised here too or bound views keep stale values.
				NotifyOfPropertyChange(() => DomainKey);
				NotifyOfPropertyChange(() => Token);
				NotifyOfPropertyChange(() => TokenName);
			}
		}
		private string _TokenName;

		/// <summary>
		/// Gets or sets the boolean value to signify if the custom value is 'Editable'.
		/// </summary>
		[JsonProperty("V")]
		[Attr.DatabaseField]
		[Attr.FieldToken("Value")]
		public bool Value
		{
			get => _Value;
			set
			{
				if (_Value == value)
					return;

				_Value = value;
				NotifyOfPropertyChange(() => Value);
			}
		}
		private bool _Value;

		/// <summary>
		/// Sequence is never serialized, so after a reload from the blob it is always null until
		/// set again.
		/// </summary>
		[JsonIgnore]
		public int? Sequence
		{
			get => _Sequence;
			set
			{
				if (Nullable.Equals(_Sequence, value))
					return;

				_Sequence = value;
				NotifyOfPropertyChange(() => Sequence);
			}
		}
		private int? _Sequence;

		/// <summary>
		/// Gets the complete <see cref="NorrorelTranslateToken"/> lookup data by referencing the token name.
		/// </summary>
		[JsonIgnore]
		public NorrorelTranslateToken Token => NorrorelTranslateToken.GetByName(TokenName);

		#endregion
	}
}
