using Bestmix.Domain.Enums;
using Newtonsoft.Json;
using System;

// ReSharper disable InconsistentNaming

namespace Bestmix.Domain.Dtos.User.ASM
{
	/// <summary>
	/// Option counts as reported by the licence service. Licensed is the total and Available is the
	/// unused remainder.
	/// </summary>
	public class SubscriptionOptionValue { //die durch ASM definierten Zusatz-Optionen, bspw. LMS.Integration

		[JsonProperty("optionId")]
		public string Code { get; set; }

		[JsonProperty("optionDescription")]
		public string Description { get; set; }

		[JsonProperty("licensed")]
		public int Licensed { get; set; }

		[JsonProperty("available")]
		public int Available { get; set; } //Wichtig für Statistics.Users

		[JsonProperty("optionType")]
		public int TypeNumber { get; set; }

		[JsonIgnore]
		public OptionType Type => (OptionType)TypeNumber; //z.B. für Lizenzrechner

		/// <summary>
		/// Used count is Licensed minus Available, for example 10 licensed with 3 available shows
		/// "7/10".
		/// </summary>
		[JsonIgnore]
		public string Subscriptions => $"{Licensed - Available}/{Licensed}"; //ausgenutzte Klicks/lizenzierte Klicks

		[JsonIgnore] //für Statistics.Users
		public string DisplayValue => Description + " (" + Subscriptions + ")";

		/// <summary>
		/// Only exactly zero counts as full. A negative Available does not.
		/// </summary>
		[JsonIgnore]
		public bool IsFull => Available == 0; //true: es sind alle Lizenzen für diese Option verbraucht
	}

	/// <summary>
	/// Plan counts follow the same rules as the options: used is Licensed minus Available, and it
	/// is full only at zero.
	/// </summary>
	public class SubscriptionPlanValue { //die Standard-Lizenzmodelle der Bestmix.Nutzungsverträge mit allg. Grenzen: UserCount/User, ExportCount/Jahr, FormulationCount/Jahr, ...
		[JsonProperty("planId")]
		public string Code { get; set; }

		[JsonProperty("planDescription")]
		public string Description { get; set; }

		[JsonProperty("licensed")]
		public int Licensed { get; set; }

		[JsonProperty("available")]
		public int Available { get; set; } //Wichtig für Statistics.Users

		[JsonIgnore]
		public string DisplayValue => $"{Description} ({Licensed - Available}/{Licensed})";

		[JsonIgnore]
		public bool IsFull => Available == 0; //true: es sind alle Lizenzen für dieses Modell verbraucht
	}
}
