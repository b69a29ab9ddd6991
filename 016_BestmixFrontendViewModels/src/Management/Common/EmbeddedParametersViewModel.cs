/*
 * Lets a user edit the embedded parameter settings of a conditional layout text or a library
 * entity. The user picks a parameter count with a spinner; a setup button then trims or fills the
 * entity's settings so sequences 0 to count-1 exist, and builds one form per setting. The
 * constructor reads the current count and picks the info-dialog icon and text. OnInitialized then
 * creates the two top forms, loads lookup lists and builds the per-parameter forms.
 * ValidateEmbeddedParameters checks that the {n} tags in each language's text fit the count and
 * that every setting has its required selections.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.EmptyStatesView;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Management.Common;

public class EmbeddedParametersViewModel : ViewModelBase
{
   /// <summary>
   /// The object whose EmbeddedParameterSettings collection is read, trimmed and extended in place
   /// by SetupParameterTabs.
   /// </summary>
   private IHasEmbeddedParameters _entity;
   public IHasEmbeddedParameters Entity
   {
      get
      {
         return this._entity;
      }

      set
      {
         if (object.Equals((object)this._entity, (object)value))
            return;
         this._entity = value;
         this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Entity)));
      }
   }
   private int _numberOfParameters;
   /// <summary>
   /// Bound to the spinner; it can differ from the settings count until SetupParameterTabs runs,
   /// and ValidateEmbeddedParameters fails while the two differ.
   /// </summary>
   public int NumberOfParameters
   {
      get
      {
         return this._numberOfParameters;
      }

      set
      {
         if (this._numberOfParameters == value)
            return;
         this._numberOfParameters = value;
         this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(NumberOfParameters)));
      }
   }
   private IList<ListParameter> _allParameters;
   /// <summary>
   /// Parameter choices for the per-setting lookup, with table-typed parameters already removed in
   /// OnInitialized.
   /// </summary>
   public IList<ListParameter> AllParameters
   {
      get
      {
         return this._allParameters;
      }

      set
      {
         if (object.Equals((object)this._allParameters, (object)value))
            return;
         this._allParameters = value;
         this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(AllParameters)));
      }
   }
   private IList<ListDataLanguage> _allDataLanguages;
   /// <summary>
   /// Languages whose text is searched for tags during validation; it is null until OnInitialized
   /// has loaded it.
   /// </summary>
   public IList<ListDataLanguage> AllDataLanguages
   {
      get
      {
         return this._allDataLanguages;
      }

      set
      {
         if (object.Equals((object)this._allDataLanguages, (object)value))
            return;
         this._allDataLanguages = value;
         this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(AllDataLanguages)));
      }
   }
   private IList<ListUnit> _allUnits;
   /// <summary>
   /// Unit choices for the per-setting unit lookup.
   /// </summary>
   public IList<ListUnit> AllUnits
   {
      get
      {
         return this._allUnits;
      }

      set
      {
         if (object.Equals((object)this._allUnits, (object)value))
            return;
         this._allUnits = value;
         this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(AllUnits)));
      }
   }
   private INorrorelFormContext _numberOfParametersContext;
   public INorrorelFormContext NumberOfParametersContext
   {
      get
      {
         return this._numberOfParametersContext;
      }

      set
      {
         if (object.Equals((object)this._numberOfParametersContext, (object)value))
            return;
         this._numberOfParametersContext = value;
         this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(NumberOfParametersContext)));
      }
   }
   private INorrorelFormContext _setupParametersContext;
   public INorrorelFormContext SetupParametersContext
   {
      get
      {
         return this._setupParametersContext;
      }

      set
      {
         if (object.Equals((object)this._setupParametersContext, (object)value))
            return;
         this._setupParametersContext = value;
         this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(SetupParametersContext)));
      }
   }
   private NorrorelObservableCollection<NorrorelFormContext<EmbeddedParameterSettingsValue>> _embeddedParameterFormContexts = new NorrorelObservableCollection<NorrorelFormContext<EmbeddedParameterSettingsValue>>();
   /// <summary>
   /// One form per embedded parameter setting, shown as tabs captioned "{n}".
   /// CreateParameterFormContexts replaces the whole collection on each rebuild.
   /// </summary>
   public NorrorelObservableCollection<NorrorelFormContext<EmbeddedParameterSettingsValue>> EmbeddedParameterFormContexts
   {
      get
      {
         return this._embeddedParameterFormContexts;
      }

      set
      {
         if (object.Equals((object)this._embeddedParameterFormContexts, (object)value))
            return;
         this._embeddedParameterFormContexts = value;
         this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(EmbeddedParameterFormContexts)));
      }
   }
   private NorrorelFormContext<EmbeddedParameterSettingsValue> _activeEmbeddedParameterFormContext;
   /// <summary>
   /// The selected parameter tab. It is only set automatically when it is null and forms exist.
   /// </summary>
   public NorrorelFormContext<EmbeddedParameterSettingsValue> ActiveEmbeddedParameterFormContext
   {
      get
      {
         return this._activeEmbeddedParameterFormContext;
      }

      set
      {
         if (object.Equals((object)this._activeEmbeddedParameterFormContext, (object)value))
            return;
         this._activeEmbeddedParameterFormContext = value;
         this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(ActiveEmbeddedParameterFormContext)));
      }
   }
   private bool _isParameterContentTabVisible;
   /// <summary>
   /// True when the count is above zero, so the parameter content area is shown only when there is
   /// something to edit.
   /// </summary>
   public bool IsParameterContentTabVisible
   {
      get
      {
         return this._isParameterContentTabVisible;
      }

      set
      {
         if (this._isParameterContentTabVisible == value)
            return;
         this._isParameterContentTabVisible = value;
         this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsParameterContentTabVisible)));
      }
   }
   /// <summary>
   /// Icon for the setup button's info dialog. It stays null for a library subtype that none of the
   /// checks match.
   /// </summary>
   public NorrorelImage DialogCommandImage;
   private NorrorelTranslateToken DialogCommandInfo;
   /// <summary>
   /// SetupInfoCommandSettings runs here, before OnInitialized, because
   /// CreateSetupParametersContext reads DialogCommandImage and DialogCommandInfo. An unsupported
   /// entity type throws at construction.
   /// </summary>
   public EmbeddedParametersViewModel(IHasEmbeddedParameters entity)
   {
      this.Entity = entity;
      this.NumberOfParameters = entity.EmbeddedParameterSettings.Count;
      this.SetupInfoCommandSettings();
   }

   /// <summary>
   /// Chooses the info-dialog icon and text from the entity's runtime type and, for libraries, from
   /// the subtype name. The two text subtype pairs share one icon each.
   /// </summary>
   private void SetupInfoCommandSettings()
   {
      if (this.Entity is LayoutSettingsConditionalText)
      {
         this.DialogCommandImage = BestmixImage.ConditionalTextLayoutControl;
         this.DialogCommandInfo = BestmixToken.Button_SetupParametersInfo;
         return;
      }

      if (this.Entity is Library library)
      {
         if (library.DomainSubTypeName == BestmixLibraryType.Compendium.Name)
            this.DialogCommandImage = BestmixImage.CompendiumLayoutControl;
         if (library.DomainSubTypeName == BestmixLibraryType.Text.Name || library.DomainSubTypeName == BestmixLibraryType.TextTypeFieldList.Name)
            this.DialogCommandImage = BestmixImage.Library_MultilineText;
         if (library.DomainSubTypeName == BestmixLibraryType.TextFormatted.Name || library.DomainSubTypeName == BestmixLibraryType.TextFormattedTypeFieldList.Name)
            this.DialogCommandImage = BestmixImage.Library_MultilineText_Formatted;
         this.DialogCommandInfo = BestmixToken.Button_SetupParametersLibraryInfo;
         return;
      }

      // Any entity type other than the two handled above is rejected here.
      throw new NotImplementedException("Type " + this.Entity.GetType().Name + " is not supported in the EmbeddedParametersViewModel, did you forget to extend it?");
   }
   public override async Task OnInitialized()
   {
      // The two form contexts are built before the lists load. SetupParameterTabs runs last
      // because the parameter and unit lookups it builds use AllParameters and AllUnits.
      this.NumberOfParametersContext = this.CreateNumberOfParametersContext();
      this.SetupParametersContext = this.CreateSetupParametersContext();
      this.AllUnits = await this.ApiClient.GetListObjects<ListUnit>();
      this.AllDataLanguages = await this.ApiClient.GetListObjects<ListDataLanguage>();
      var t_parameters = await this.ApiClient.GetListObjects<ListParameter>();
      // Table-typed parameters are filtered out here, so they can never be embedded.
      this.AllParameters = t_parameters.Where(x => x.DataTypeName != NorrorelDataType.Table.Name).ToList();
      await this.SetupParameterTabs();
   }

   /// <summary>
   /// Binds a spinner limited to 0..10 to NumberOfParameters on this view model. Changing it alone
   /// does not touch the entity's settings.
   /// </summary>
   private INorrorelFormContext CreateNumberOfParametersContext()
   {
      int max = 10;
      NorrorelFormContext<EmbeddedParametersViewModel> formContext = new NorrorelFormContext<EmbeddedParametersViewModel>();
      formContext.AddFieldNumericSpin(BestmixToken.Field_NumberOfParameters, x => x.NumberOfParameters, DisplayWidth.OneFifty, 0, max);
      formContext.Entity = this;
      return formContext;
   }

   /// <summary>
   /// Holds the button that applies the chosen count by calling SetupParameterTabs, plus an info
   /// dialog built from the values chosen in SetupInfoCommandSettings.
   /// </summary>
   private INorrorelFormContext CreateSetupParametersContext()
   {
      NorrorelFormContext<EmbeddedParametersViewModel> formContext = new NorrorelFormContext<EmbeddedParametersViewModel>();
      formContext.AddFieldRoundedButton(NorrorelTranslateToken.Empty, BestmixToken.Button_SetupParameters, DisplayWidth.OneFifty, _ => this.SetupParameterTabs())
                 .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(this.DialogCommandImage, BestmixToken.Button_SetupParameters, this.DialogCommandInfo, this));
      formContext.ShowLabels = false;
      formContext.Entity = this;
      return formContext;
   }

   /// <summary>
   /// Syncs the entity's settings with NumberOfParameters, then rebuilds the forms. The work is
   /// synchronous and returns a finished Task so it can serve as the button callback. Example:
   /// settings with sequences 0, 1, 2, 3 and a count of 2 lose 2 and 3; settings 0, 1 with a count
   /// of 4 gain new 2 and 3.
   /// </summary>
   public Task SetupParameterTabs()
   {
      using (new WaitCursor())
      {
         // The count is copied once so that every step below uses the same value.
         var t_numberOfParameters = this.NumberOfParameters;
         this.IsParameterContentTabVisible = t_numberOfParameters > 0;
         EmbeddedParameterSettingsValueCollection settings = this.Entity.EmbeddedParameterSettings;
         // ToList snapshots the matches first, so removing them does not change the sequence being
         // enumerated.
         foreach (EmbeddedParameterSettingsValue setting in settings.Where(x => x.Sequence >= t_numberOfParameters).ToList())
            settings.Remove(setting);

         // Existing settings below the count keep their values. Only missing sequences get a
         // default entry using rounding, value-before-unit order and a space between them.
         // SingleOrDefault throws if two settings share a sequence.
         for (int i = 0; i < t_numberOfParameters; i++)
         {
            EmbeddedParameterSettingsValue t_setting = settings.SingleOrDefault(x => x.Sequence == i);
            if (t_setting == null)
            {
               t_setting = new EmbeddedParameterSettingsValue
               {
                  Sequence = i,
                  RoundingMethod = BestmixRoundingMethod.Rounding.Name,
                  ValueUnitOrder = LayoutComponentValueUnitOrder.ValueUnit.Name,
                  SpaceBetweenValueUnit = true
               };
               settings.Add(t_setting);
            }
         }

         this.CreateParameterFormContexts();
         return Task.CompletedTask;
      }
   }

   /// <summary>
   /// Builds a new collection of forms in the entity collection's own order, not sorted by
   /// sequence, so entries added by SetupParameterTabs come after the existing ones.
   /// </summary>
   private void CreateParameterFormContexts()
   {
      NorrorelObservableCollection<NorrorelFormContext<EmbeddedParameterSettingsValue>> t_list = new NorrorelObservableCollection<NorrorelFormContext<EmbeddedParameterSettingsValue>>();
      foreach (EmbeddedParameterSettingsValue paramSetting in this.Entity.EmbeddedParameterSettings)
      {
         NorrorelFormContext<EmbeddedParameterSettingsValue> t_formContext = new NorrorelFormContext<EmbeddedParameterSettingsValue>();

         var t_paramGridContext = this.GridContextBuilder.CreateLookupEditContext(this.AllParameters)
                                      .WithLookupValueMember(x => x.Id);
         // The callback writes the chosen id straight onto the setting captured for this
         // iteration. Each form therefore updates its own parameter.
         t_formContext.AddFieldLookupedit(BestmixDomainType.Parameter.TranslateToken, x => x.ParameterId, t_paramGridContext, DisplayWidth.ThreeHundred, id =>
         {
            return Task.FromResult(paramSetting.ParameterId = id);
         });

         var t_unitGridContext = this.GridContextBuilder.CreateLookupEditContext(this.AllUnits)
                                     .WithLookupValueMember(x => x.Id);
         t_formContext.AddFieldLookupedit(BestmixToken.Field_Unit, x => x.UnitId, t_unitGridContext, DisplayWidth.ThreeHundred, id =>
         {
            return Task.FromResult(paramSetting.UnitId = id);
         });

         t_formContext.AddFieldNumericInt(BestmixToken.Field_MinDecimals, x => x.MinDecimals);
         t_formContext.AddFieldNumericInt(BestmixToken.Field_MaxDecimals, x => x.MaxDecimals);
         // Decimal places come from the user's recipe composition decimals setting, falling back
         // to 4 when the key is absent.
         t_formContext.AddFieldNumeric(BestmixToken.Field_RoundingFactor, x => x.RoundingFactor, DisplayWidth.Auto)
                      .WithNumberOfDecimals(this.UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name)?.FromJson<int>() ?? 4);

         // Lookup over all rounding methods that shows DisplayValue but stores Name, so
         // RoundingMethod holds the method's name string.
         NorrorelGridContext<BestmixRoundingMethod> t_roundingMethodContext = new NorrorelGridContext<BestmixRoundingMethod>();
         t_roundingMethodContext.AddFieldLabel(NorrorelTranslateToken.Value, nameof(BestmixRoundingMethod.DisplayValue))
                                .WidthInStars = 1;
         t_roundingMethodContext.Items = BestmixRoundingMethod.GetAll();
         t_roundingMethodContext.EmptyStatesManager.ViewSize = EEmptyStatesViewSize.NoItemsNoErrorAtAll;
         t_roundingMethodContext.LookupDisplayMember = nameof(BestmixRoundingMethod.DisplayValue);
         t_roundingMethodContext.LookupValueMember = nameof(BestmixRoundingMethod.Name);
         t_roundingMethodContext.ApplyDefaultsForLookUp();
         t_formContext.AddFieldLookupedit(BestmixToken.Field_RoundingMethod, x => x.RoundingMethod, t_roundingMethodContext, DisplayWidth.ThreeHundred)
                      .WithIsOneWayBinding(false);

         t_formContext.AddFieldCheckBox(BestmixToken.Field_PrintUnit, x => x.PrintUnit);
         // Value/unit order and the space option are indented under the print-unit checkbox. They
         // use two-way binding like the rounding method.
         t_formContext.AddFieldEnumLookup(BestmixToken.Field_FieldOrder, x => x.ValueUnitOrder, NorrorelEnum.GetAll<LayoutComponentValueUnitOrder>(), null, DisplayWidth.ThreeHundred)
                      .WithIndentation(25)
                      .WithIsOneWayBinding(false);
         t_formContext.AddFieldCheckBox(BestmixToken.Field_SpaceValueUnit, x => x.SpaceBetweenValueUnit)
                      .WithIndentation(25);

         // The tab caption uses the same "{n}" form as the tags that ValidateEmbeddedParameters
         // looks for in the text.
         t_formContext.DisplayToken = NorrorelTranslateToken.FromText("{"+paramSetting.Sequence+"}");
         t_formContext.Entity = paramSetting;
         t_list.Add(t_formContext);
      }

      this.EmbeddedParameterFormContexts = t_list;
      // An already active form is kept. Only when none is active does the first tab get selected.
      if (this.ActiveEmbeddedParameterFormContext == null && this.EmbeddedParameterFormContexts.IsNotNullOrEmpty())
         this.ActiveEmbeddedParameterFormContext = this.EmbeddedParameterFormContexts.First();
   }

   /// <summary>
   /// Returns false on the first failed rule: the count must match the settings, tags must be in
   /// range, tag sets must be consistent, each setting needs a parameter, and numeric parameters
   /// need a unit. Languages with blank text are absent from the tag map, so they are not checked.
   /// </summary>
   public bool ValidateEmbeddedParameters(MultiLanguageText content, bool enableGaps)
   {
      Dictionary<int, HashSet<int>> t_parameterTags = GetParameterTagsForAllLanguages(content);
      EmbeddedParameterSettingsValueCollection t_settings = this.Entity.EmbeddedParameterSettings;
      int t_numParams = this.NumberOfParameters;
      if (t_numParams != t_settings.Count)
         return false;

      // Tags outside 0..NumberOfParameters-1 fail validation; negative values cannot come from the
      // \d+ pattern. With zero parameters any tag fails, because an empty set counts as {0}
      // (DefaultIfEmpty) and Math.Max keeps the upper bound at 0. Example: 3 parameters allow {0},
      // {1} and {2}, so {3} is rejected.
      if (t_parameterTags.Values.Any(x => x.DefaultIfEmpty().Min() < 0 || x.DefaultIfEmpty().Max() > Math.Max(0, t_numParams - 1)))
         return false;

      // With gaps allowed, every language must use exactly the same set of tags. Example: {0},{2}
      // in both languages passes, but {0},{2} against {0},{1} fails.
      if (enableGaps)
      {
         if (!t_parameterTags.Values.Select(x => string.Join(",", x.OrderBy(y => y))).AreAllSame())
            return false;
      }
      else
      {
         // Without gaps, each language needs as many distinct tags as parameters. Together with
         // the range check, this means every index appears. Example: with 3 parameters,
         // {0},{1},{2} passes but {0},{2} fails.
         if (t_parameterTags.Values.Any(x => x.Count != t_numParams))
            return false;
      }

      // A ParameterId of 0 means no parameter has been picked for that setting.
      if (t_settings.Any(x => x.ParameterId == 0))
         return false;

      // A unit is required only for numeric parameters; other parameters may leave UnitId at 0.
      if (t_settings.Any(x => x.Parameter.IsNumeric && x.UnitId == 0))
         return false;

      return true;
   }
   /// <summary>
   /// Collects the distinct numbers written as {n} in the text, so repeats count once. Example:
   /// "{0} kg / {1} {0}" gives {0, 1}. int.Parse throws OverflowException for digit runs beyond the
   /// int range.
   /// </summary>
   private HashSet<int> GetEmbeddedParameterTags(string text)
   {
      HashSet<int> t_params = new HashSet<int>();
      if (string.IsNullOrWhiteSpace(text))
         return t_params;

      Regex regEx = new Regex(@"{\d+}");
      for (Match match = regEx.Match(text); match.Success; match = match.NextMatch())
      {
         var t_num = int.Parse(match.Value.TrimStart('{').TrimEnd('}'));
         t_params.Add(t_num);
      }

      return t_params;
   }
   /// <summary>
   /// Maps each language id to the tag set of its text after HTML is stripped, so markup cannot
   /// hide or split a tag. Dictionary.Add throws if the language list holds the same id twice.
   /// </summary>
   private Dictionary<int, HashSet<int>> GetParameterTagsForAllLanguages(MultiLanguageText content)
   {
      Dictionary<int, HashSet<int>> t_params = new Dictionary<int, HashSet<int>>();
      foreach (ListDataLanguage language in this.AllDataLanguages)
      {
         var t_content = content.GetText(language.Id)
                                .GetTextFromHtml();
         if (string.IsNullOrWhiteSpace(t_content))
            continue;

         var t_parameterSet = this.GetEmbeddedParameterTags(t_content);
         t_params.Add(language.Id, t_parameterSet);
      }

      return t_params;
   }
}
