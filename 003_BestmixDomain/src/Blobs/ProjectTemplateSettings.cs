/*
 * Holds layout settings as a blob object: tab settings, intermediate screen form property
 * settings, and column settings for the formula composition and formula analysis grids. The
 * constructor sets every collection to an empty instance, so a fresh object never returns null,
 * although the setters still accept null. Each property is a database field serialized under a
 * short JSON name. Setters raise a change notification only when the new value differs by Equals.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
	public class ProjectTemplateSettings : BlobObject
	{
		private TabSettingCollection tabSettings;
		private FormPropertySettingCollection intermediateScreenSettings;
		private GridColumnSettingCollection formulaCompositionGridSettings;
		private GridColumnSettingCollection formulaAnalysisGridSettings;

		public ProjectTemplateSettings()
		{
			TabSettings = new TabSettingCollection();
			IntermediateScreenSettings = new FormPropertySettingCollection();
			FormulaCompositionGridSettings = new GridColumnSettingCollection();
			FormulaAnalysisGridSettings = new GridColumnSettingCollection();
		}

		[DatabaseField]
		[JsonProperty("TBS")]
		public TabSettingCollection TabSettings
		{
			get
			{
				return tabSettings;
			}

			set
			{
				if (Equals(tabSettings, value))
					return;

				tabSettings = value;
				NotifyOfPropertyChange(() => TabSettings);
			}
		}

		[DatabaseField]
		[JsonProperty("ISS")]
		public FormPropertySettingCollection IntermediateScreenSettings
		{
			get
			{
				return intermediateScreenSettings;
			}

			set
			{
				if (Equals(intermediateScreenSettings, value))
					return;

				intermediateScreenSettings = value;
				NotifyOfPropertyChange(() => IntermediateScreenSettings);
			}
		}

		[DatabaseField]
		[JsonProperty("FCGS")]
		public GridColumnSettingCollection FormulaCompositionGridSettings
		{
			get
			{
				return formulaCompositionGridSettings;
			}

			set
			{
				if (Equals(formulaCompositionGridSettings, value))
					return;

				formulaCompositionGridSettings = value;
				NotifyOfPropertyChange(() => FormulaCompositionGridSettings);
			}
		}

		[DatabaseField]
		[JsonProperty("FAGS")]
		public GridColumnSettingCollection FormulaAnalysisGridSettings
		{
			get
			{
				return formulaAnalysisGridSettings;
			}

			set
			{
				if (Equals(formulaAnalysisGridSettings, value))
					return;

				formulaAnalysisGridSettings = value;
				NotifyOfPropertyChange(() => FormulaAnalysisGridSettings);
			}
		}
	}
}
