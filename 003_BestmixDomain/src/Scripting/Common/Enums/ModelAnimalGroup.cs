namespace Bestmix.Domain.Scripting.Common.Enums
{
	/// <summary>
	/// Primary animal types and production stages for other model animals
	/// </summary>
	public enum ModelAnimalGroup
	{
		/// <summary>
		/// Lactating Cow
		/// </summary>
		LactatingCow = 1,

		/// <summary>
		/// Dry Cow
		/// </summary>
		DryCow = 2,

		/// <summary>
		/// Replacement Heifer
		/// </summary>
		ReplacementHeifer = 3,

		/// <summary>
		/// Young Calf
		/// </summary>
		YoungCalf = 4,

		/// <summary>
		/// Grower Finisher
		/// </summary>
		GrowerFinisher = 5,

		/// <summary>
		/// Lactating Beef Cow
		/// </summary>
		LactatingBeefCow = 6,

		/// <summary>
		/// Dual Purpose
		/// </summary>
		DualPurpose = 7,

		/// <summary>
		/// Grower Finisher Pigs
		/// </summary>
		GrowerFinisherPigs = 8,

		/// <summary>
		/// Gestating Sows
		/// </summary>
		GestatingSows = 9,

		/// <summary>
		/// Lactating Sows
		/// </summary>
		LactatingSows = 10,

		/// <summary>
		/// Starting Pigs
		/// </summary>
		StartingPigs = 11,

		/// <summary>
		/// Broilers
		/// </summary>
		Broilers = 12,

		/// <summary>
		/// Layers
		/// </summary>
		Layers = 13,

		/// <summary>
		/// Pullets
		/// </summary>
		Pullets = 14,

		/// <summary>
		/// Breeders
		/// </summary>
		Breeders = 15,

		/// <summary>
		/// Dairy Sheep
		/// </summary>
		DairySheep = 16,

		/// <summary>
		/// Dry Ewe
		/// </summary>
		DryEwe = 17,

		/// <summary>
		/// Suckling Ewe
		/// </summary>
		SucklingEwe = 18,

		/// <summary>
		/// Grower Finisher Lamb
		/// </summary>
		GrowerFinisherLamb = 19,

		/// <summary>
		/// Replacement Ewe Lamb
		/// </summary>
		ReplacementEweLamb = 20,

		/// <summary>
		/// Ram
		/// </summary>
		Ram = 21,

		/// <summary>
		/// Dairy Goat
		/// </summary>
		DairyGoat = 22,

		/// <summary>
		/// Replacement Doe
		/// </summary>
		ReplacementDoe = 23,

		/// <summary>
		/// Buck
		/// </summary>
		Buck = 24,

		/// <summary>
		/// Finisher Cow
		/// </summary>
		FinisherCow = 25,

		/// <summary>
		/// Dog
		/// </summary>
		Dog = 26,

		/// <summary>
		/// Puppy
		/// </summary>
		Puppy = 27,

		/// <summary>
		/// Cat
		/// </summary>
		Cat = 28,

		/// <summary>
		/// Kitten
		/// </summary>
		Kitten = 29,
	}
}
