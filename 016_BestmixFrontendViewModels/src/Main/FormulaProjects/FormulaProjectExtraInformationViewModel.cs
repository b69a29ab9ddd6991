/*
 * Supplies the ordered extra-information values shown on top of a formula project: pricelist,
 * concentrate pricelist and batch weight. Pricelist fields first get display text, but only where
 * read permission exists. A candidate is kept only if its configuration entry says to show it on
 * top. Additional entries are dropped unless requested, and the remaining values are ordered by
 * their configured sequence. A grid user setting is loaded in the constructor from the given key.
 */
using System.Collections.Generic;
using System.Linq;

using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.ExtraInformationValues;

using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.UserSettings.Controls;

using Bestmix.Frontend.ViewModels.Main.HasExtraInformation;


namespace Bestmix.Frontend.ViewModels.Main.FormulaProjects
{
	public sealed class FormulaProjectExtraInformationViewModel<TFormulaProject> : ExtraInformationViewModel<TFormulaProject> where TFormulaProject : FormulaProject, new()
	{
		private ControlUserSetting verticalFlowGridUserSetting;

		public ControlUserSetting VerticalFlowGridUserSetting
		{
			get { return verticalFlowGridUserSetting; }
			private set
			{
				// Equals stops a property change from being raised when the same setting is
				// assigned again.
				if (Equals(verticalFlowGridUserSetting, value))
				{
					return;
				}
				verticalFlowGridUserSetting = value;
				OnPropertyChanged(nameof(VerticalFlowGridUserSetting));
			}
		}

		public FormulaProjectExtraInformationViewModel(NorrorelUserSettingKey gridSettingKey) : base(true)
		{
			VerticalFlowGridUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(gridSettingKey);
		}

		protected override void InitializeExtraInformationOnEntity()
		{
			base.InitializeExtraInformationOnEntity();
			Entity.PricelistOnTop.VisualValue = Entity.IngredientPricelist?.HasReadPermission ?? false ? Entity.IngredientPricelist.DescriptionOrNoDescription : null;
			// Only a RationProject has a concentrate pricelist, so for other project types, or
			// without read permission, the value becomes null.
			Entity.PricelistConcentrateOnTop.VisualValue = (Entity as RationProject)?.ConcentrateIngredientPricelist?.HasReadPermission ?? false ? (Entity as RationProject).ConcentrateIngredientPricelist.DescriptionOrNoDescription : null;
		}

		protected override IEnumerable<ITypedValue> GetExtraInformation(bool includeAdditional)
		{
			var typedValues = new List<TypedValueWithSequence>();
			typedValues.AddRange(GetGeneralInformationTypedValues(includeAdditional));
			typedValues.AddRange(GetParameterInformationTypedValues(includeAdditional));

			// OrderBy is stable, so values with equal sequence keep the order they were added in:
			// general values before parameter values.
			return typedValues.OrderBy(x => x.Sequence).Select(x => x.TypedValue);
		}

		private List<TypedValueWithSequence> GetGeneralInformationTypedValues(bool includeAdditional)
		{
			var typedValues = new List<TypedValueWithSequence>();
			// ToDictionary throws if two configuration entries share the same
			// InformationOnTopProperty.
			var extraInformationValuesByProperty = HasExtraInformationValues.ExtraGeneralParameterInformationValues.ToDictionary(x => x.InformationOnTopProperty);

			void AddTypedValue(ExtraInformationTypedValue typedValue)
			{
				if (!extraInformationValuesByProperty.TryGetValue(typedValue.InformationOnTopProperty, out var extraInformationValue)) return;
				if (!extraInformationValue.ShowOnTop) return;
				if (!includeAdditional && extraInformationValue.AdditionalTotal) return;
				typedValue.IsEditable = extraInformationValue.EditTotal;
				typedValues.Add(new TypedValueWithSequence(typedValue, extraInformationValue.SequenceTotal));
			}

			AddTypedValue(Entity.PricelistOnTop);
			AddTypedValue(Entity.PricelistConcentrateOnTop);
			AddTypedValue(Entity.VisualBatchWeightOnTop);
			return typedValues;
		}
	}
}
