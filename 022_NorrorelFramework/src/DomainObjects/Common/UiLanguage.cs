using System.Linq;
using Norrorel.Framework.Blobs;
using Newtonsoft.Json;

namespace Norrorel.Framework.DomainObjects.Common
{
	public class UiLanguage
	{
		/// <summary>
		/// ISO Language code. 
		/// </summary>
		public string Code { get; set; }

		/// <summary>
		/// Language description.
		/// </summary>
		public MultiLanguageText Description { get; set; }

		/// <summary>
		/// Used for UI Display to user.
		/// </summary>
		[JsonIgnore]
		public string DisplayValue => Code + " - " + Description.FirstOrDefault()?.Text;

		/// <summary>
		/// Tells you if you need to capitalize nouns in sentences.
		/// </summary>
		[JsonIgnore]
		public bool HasNounCapitalization => string.Equals(Code, "de-DE", StringComparison.InvariantCultureIgnoreCase);
	}
}
