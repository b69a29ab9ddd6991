/*
 * Drives the dialog shown when a formula is saved, where the user picks what to store besides the
 * formula itself: prices, constraints, swing, the composition state of changed sub-recipes, and a
 * reason for change. The constructor turns the dialog argument, user settings and permissions into
 * starting choices and into flags that lock or show options. OnInitialized then builds the
 * sub-recipe form or a plain message. Confirm checks price permissions and writes the choices back
 * into the same argument object. OnDeactivated and CanClose use the confirmed flag to decide
 * whether the reason text is kept and whether the window may close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Formulas.Dialogs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public class FormulaSaveDialogViewModel : DialogViewModelBase, ICanConfirm, ICanCancel, IHasWindowUserSetting
{
	/// <summary>
	/// Changed sub-recipes taken from the argument; the form and the message list them, and
	/// OnInitialized tests their current composition state.
	/// </summary>
	private IEnumerable<RecipeBase> _subRecipes;

	/// <summary>
	/// Set only by a successful Confirm; OnDeactivated and CanClose read it.
	/// </summary>
	private bool _confirmed;

	private bool _saveConstraints;

	private bool _saveSwing;

	private bool _dimensionOnly;

	/// <summary>
	/// Same object the caller passed in; Confirm writes the user's choices into it, so the caller
	/// reads them from there after the dialog closes.
	/// </summary>
	private FormulaSaveDialogArg _formulaSaveDialogArg;

	private bool _saveFixed;

	private bool _saveManual;

	private bool _allSubRecipesFixed;

	private bool _allSubRecipesManual;

	private NorrorelFormContext<FormulaSaveDialogViewModel> _subRecipeOptionsFormContext;

	private bool _savePrices;

	private bool _showPrices;

	private bool _canChangeSwingSaving;

	private Formula _mainFormula;

	private AuditTrailReasonForChange _reasonForChange;

	private bool _askReasonForChangeForConstraints;

	private bool _askReasonForChangeForComposition;

	private bool _askReasonForChangeForParameters;

	private bool _askReasonForChangeForRecipeDeclaration;

	private bool _askReasonForChangeForGeneral;

	private bool _askReasonForChangeParameterSettings;

	private bool _askReasonForChangeForAnalysisValues;

	private bool _askReasonForChangeForAllergens;

	private bool _askReasonForChangeForClaims;

	public FormulaSaveDialogArg FormulaSaveDialogArg
	{
		get
		{
			return _formulaSaveDialogArg;
		}
		private set
		{
			// CanCancel is derived from this argument, so its change is raised as well.
			if (!object.Equals(_formulaSaveDialogArg, value))
			{
				_formulaSaveDialogArg = value;
				OnPropertyChanged(PropertyChangedEventArgsCache.CanCancel);
				OnPropertyChanged(PropertyChangedEventArgsCache.FormulaSaveDialogArg);
			}
		}
	}

	public bool SaveFixed
	{
		get
		{
			return _saveFixed;
		}
		set
		{
			if (_saveFixed != value)
			{
				_saveFixed = value;
				OnPropertyChanged(PropertyChangedEventArgsCache.SaveFixed);
			}
		}
	}

	public bool SaveManual
	{
		get
		{
			return _saveManual;
		}
		set
		{
			if (_saveManual != value)
			{
				_saveManual = value;
				OnPropertyChanged(PropertyChangedEventArgsCache.SaveManual);
			}
		}
	}

	/// <summary>
	/// True when every changed sub-recipe is already Fixed, which hides the fixed checkbox; with no
	/// sub-recipes this is true, because All on an empty sequence is true.
	/// </summary>
	public bool AllSubRecipesFixed
	{
		get
		{
			return _allSubRecipesFixed;
		}
		private set
		{
			if (_allSubRecipesFixed != value)
			{
				_allSubRecipesFixed = value;
				OnPropertyChanged(PropertyChangedEventArgsCache.AllSubRecipesFixed);
			}
		}
	}

	public bool AllSubRecipesManual
	{
		get
		{
			return _allSubRecipesManual;
		}
		private set
		{
			if (_allSubRecipesManual != value)
			{
				_allSubRecipesManual = value;
				OnPropertyChanged(PropertyChangedEventArgsCache.AllSubRecipesManual);
			}
		}
	}

	/// <summary>
	/// Title built from the name of the formula's mapped domain type and the formula's own token,
	/// so MainFormula must be set before it is read.
	/// </summary>
	public override NorrorelTranslateToken DisplayToken => BestmixToken.UILabel_SaveFormulaDialogTitle.WithParams(((NorrorelEnum)MainFormula.GetMappedDomainType()).Name, MainFormula.DisplayToken);

	public NorrorelFormContext<FormulaSaveDialogViewModel> SubRecipeOptionsFormContext
	{
		get
		{
			return _subRecipeOptionsFormContext;
		}
		set
		{
			if (!object.Equals(_subRecipeOptionsFormContext, value))
			{
				_subRecipeOptionsFormContext = value;
				OnPropertyChanged(PropertyChangedEventArgsCache.SubRecipeOptionsFormContext);
			}
		}
	}

	public bool SavePrices
	{
		get
		{
			return _savePrices;
		}
		set
		{
			if (_savePrices != value)
			{
				_savePrices = value;
				OnPropertyChanged(PropertyChangedEventArgsCache.SavePrices);
			}
		}
	}

	public bool ShowPrices
	{
		get
		{
			return _showPrices;
		}
		set
		{
			if (_showPrices != value)
			{
				_showPrices = value;
				OnPropertyChanged(PropertyChangedEventArgsCache.ShowPrices);
			}
		}
	}

	/// <summary>
	/// True only when the formula has changed prices, the price setting is neither Always nor
	/// Never, and the dialog was not opened from another entity.
	/// </summary>
	public bool CanChangePriceSaving { get; }

	/// <summary>
	/// True only when constraints changed, the constraint setting is neither Always nor Never, the
	/// user may update the formula, and, in dimension-only mode, may also update its dimension.
	/// </summary>
	public bool CanChangeConstraintSaving { get; }

	public bool CanChangeSwingSaving
	{
		get
		{
			return _canChangeSwingSaving;
		}
		set
		{
			if (_canChangeSwingSaving != value)
			{
				_canChangeSwingSaving = value;
				OnPropertyChanged(PropertyChangedEventArgsCache.CanChangeSwingSaving);
			}
		}
	}

	public bool ShowSubRecipesPart { get; }

	public bool ShowConstraints { get; }

	public bool ShowSwing { get; }

	public bool AllowSaveAsFixedSubRecipes { get; }

	public bool AllowSaveAsManualSubRecipes { get; }

	public Formula MainFormula
	{
		get
		{
			return _mainFormula;
		}
		set
		{
			if (!object.Equals(_mainFormula, value))
			{
				_mainFormula = value;
				// DisplayToken reads MainFormula, so bound titles must refresh with it.
				OnPropertyChanged(PropertyChangedEventArgsCache.DisplayToken);
				OnPropertyChanged(PropertyChangedEventArgsCache.MainFormula);
			}
		}
	}

	public AuditTrailReasonForChange ReasonForChange
	{
		get
		{
			return _reasonForChange;
		}
		set
		{
			if (!object.Equals(_reasonForChange, value))
			{
				_reasonForChange = value;
				OnPropertyChanged(PropertyChangedEventArgsCache.CanConfirm);
				OnPropertyChanged(PropertyChangedEventArgsCache.ReasonForChange);
			}
		}
	}

	/// <summary>
	/// Allowed when the reason text holds something other than whitespace, or when no reason is
	/// being asked for at all.
	/// </summary>
	public override bool CanConfirm
	{
		get
		{
			if (!string.IsNullOrWhiteSpace(ReasonForChange.ReasonForChange))
			{
				return true;
			}
			return !ReasonForChangeVisible;
		}
	}

	/// <summary>
	/// Falls back to true when no argument has been set.
	/// </summary>
	public override bool CanCancel => FormulaSaveDialogArg?.CanCancel ?? true;

	public bool AskReasonForChangeForConstraints
	{
		get
		{
			return _askReasonForChangeForConstraints;
		}
		set
		{
			if (_askReasonForChangeForConstraints != value)
			{
				_askReasonForChangeForConstraints = value;
				// Each ask flag raises ReasonForChangeVisible and CanConfirm, because both are
				// computed from these flags.
				OnPropertyChanged(PropertyChangedEventArgsCache.ReasonForChangeVisible);
				OnPropertyChanged(PropertyChangedEventArgsCache.CanConfirm);
				OnPropertyChanged(PropertyChangedEventArgsCache.AskReasonForChangeForConstraints);
			}
		}
	}

	public bool AskReasonForChangeForComposition
	{
		get
		{
			return _askReasonForChangeForComposition;
		}
		set
		{
			if (_askReasonForChangeForComposition != value)
			{
				_askReasonForChangeForComposition = value;
				OnPropertyChanged(PropertyChangedEventArgsCache.ReasonForChangeVisible);
				OnPropertyChanged(PropertyChangedEventArgsCache.CanConfirm);
				OnPropertyChanged(PropertyChangedEventArgsCache.AskReasonForChangeForComposition);
			}
		}
	}

	public bool AskReasonForChangeForParameters
	{
		get
		{
			return _askReasonForChangeForParameters;
		}
		set
		{
			if (_askReasonForChangeForParameters != value)
			{
				_askReasonForChangeForParameters = value;
				OnPropertyChanged(PropertyChangedEventArgsCache.ReasonForChangeVisible);
				OnPropertyChanged(PropertyChangedEventArgsCache.CanConfirm);
				OnPropertyChanged(PropertyChangedEventArgsCache.AskReasonForChangeForParameters);
			}
		}
	}

	public bool AskReasonForChangeForRecipeDeclaration
	{
		get
		{
			return _askReasonForChangeForRecipeDeclaration;
		}
		set
		{
			if (_askReasonForChangeForRecipeDeclaration != value)
			{
				_askReasonForChangeForRecipeDeclaration = value;
				OnPropertyChanged(PropertyChangedEventArgsCache.ReasonForChangeVisible);
				OnPropertyChanged(PropertyChangedEventArgsCache.CanConfirm);
				OnPropertyChanged(PropertyChangedEventArgsCache.AskReasonForChangeForRecipeDeclaration);
			}
		}
	}

	public bool AskReasonForChangeForGeneral
	{
		get
		{
			return _askReasonForChangeForGeneral;
		}
		set
		{
			if (_askReasonForChangeForGeneral != value)
			{
				_askReasonForChangeForGeneral = value;
				OnPropertyChanged(PropertyChangedEventArgsCache.ReasonForChangeVisible);
				OnPropertyChanged(PropertyChangedEventArgsCache.CanConfirm);
				OnPropertyChanged(PropertyChangedEventArgsCache.AskReasonForChangeForGeneral);
			}
		}
	}

	public bool AskReasonForChangeParameterSettings
	{
		get
		{
			return _askReasonForChangeParameterSettings;
		}
		set
		{
			if (_askReasonForChangeParameterSettings != value)
			{
				_askReasonForChangeParameterSettings = value;
				OnPropertyChanged(PropertyChangedEventArgsCache.ReasonForChangeVisible);
				OnPropertyChanged(PropertyChangedEventArgsCache.CanConfirm);
				OnPropertyChanged(PropertyChangedEventArgsCache.AskReasonForChangeParameterSettings);
			}
		}
	}

	public bool AskReasonForChangeForAnalysisValues
	{
		get
		{
			return _askReasonForChangeForAnalysisValues;
		}
		set
		{
			if (_askReasonForChangeForAnalysisValues != value)
			{
				_askReasonForChangeForAnalysisValues = value;
				OnPropertyChanged(PropertyChangedEventArgsCache.ReasonForChangeVisible);
				OnPropertyChanged(PropertyChangedEventArgsCache.CanConfirm);
				OnPropertyChanged(PropertyChangedEventArgsCache.AskReasonForChangeForAnalysisValues);
			}
		}
	}

	public bool AskReasonForChangeForAllergens
	{
		get
		{
			return _askReasonForChangeForAllergens;
		}
		set
		{
			if (_askReasonForChangeForAllergens != value)
			{
				_askReasonForChangeForAllergens = value;
				OnPropertyChanged(PropertyChangedEventArgsCache.ReasonForChangeVisible);
				OnPropertyChanged(PropertyChangedEventArgsCache.CanConfirm);
				OnPropertyChanged(PropertyChangedEventArgsCache.AskReasonForChangeForAllergens);
			}
		}
	}

	public bool AskReasonForChangeForClaims
	{
		get
		{
			return _askReasonForChangeForClaims;
		}
		set
		{
			if (_askReasonForChangeForClaims != value)
			{
				_askReasonForChangeForClaims = value;
				OnPropertyChanged(PropertyChangedEventArgsCache.ReasonForChangeVisible);
				OnPropertyChanged(PropertyChangedEventArgsCache.CanConfirm);
				OnPropertyChanged(PropertyChangedEventArgsCache.AskReasonForChangeForClaims);
			}
		}
	}

	/// <summary>
	/// True when constraints are both asked about and being saved, or when any other ask flag is
	/// set. Example: only AskReasonForChangeForConstraints true and SaveConstraints false gives
	/// false, so no reason is needed; switching SaveConstraints on makes it true.
	/// </summary>
	public bool ReasonForChangeVisible
	{
		get
		{
			if (!AskReasonForChangeForConstraints || !SaveConstraints)
			{
				if (!AskReasonForChangeForParameters && !AskReasonForChangeForRecipeDeclaration && !AskReasonForChangeForGeneral && !AskReasonForChangeParameterSettings && !AskReasonForChangeForAnalysisValues && !AskReasonForChangeForAllergens && !AskReasonForChangeForClaims)
				{
					return AskReasonForChangeForComposition;
				}
				return true;
			}
			return true;
		}
	}

	public FormulaSaveDialogViewModel(FormulaSaveDialogArg formulaSaveDialogArg, AuditTrailReasonForChange reasonForChange, bool dimensionOnly)
	{
		// MainFormula is set first because the permission and change checks below read it.
		MainFormula = formulaSaveDialogArg.Formula;
		base.WindowUserSetting = base.UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.Formula_SaveDialog, 800.0, 600.0);
		base.UseModernStyle = false;
		_subRecipes = formulaSaveDialogArg.ChangedSubRecipes;
		FormulaSaveDialogArg = formulaSaveDialogArg;
		bool savePrices;
		// The price default is written into the argument and then copied into SavePrices, so both
		// start with the same value.
		FormulaSaveDialogArg formulaSaveDialogArg2 = FormulaSaveDialogArg;
		// Opened from another entity: no prices. Otherwise OnRequestDefaultYes and Always start
		// checked, and any other setting starts unchecked.
		if (!formulaSaveDialogArg.IsOpenedFromOtherEntity)
		{
			if (!object.Equals(formulaSaveDialogArg.PriceSavingUserSetting, BestmixPriceSaving.OnRequestDefaultYes))
			{
				savePrices = object.Equals(formulaSaveDialogArg.PriceSavingUserSetting, BestmixPriceSaving.Always);
			}
			else
			{
				savePrices = true;
			}
		}
		else
		{
			savePrices = false;
		}
		formulaSaveDialogArg2.SavePrices = savePrices;
		SavePrices = FormulaSaveDialogArg.SavePrices;
		CanChangePriceSaving = (!MainFormula.HasChangedPrices() || object.Equals(formulaSaveDialogArg.PriceSavingUserSetting, BestmixPriceSaving.Always) || object.Equals(formulaSaveDialogArg.PriceSavingUserSetting, BestmixPriceSaving.Never) || formulaSaveDialogArg.IsOpenedFromOtherEntity) ? false : true;
		ShowPrices = formulaSaveDialogArg.ShowPrices;
		// The backing field is set directly, so the SaveConstraints setter's notifications and its
		// swing coupling do not run here. Constraints start saved when the setting is Always, or
		// OnRequestDefaultYes with changed constraints, and the user may update the formula, or
		// its dimension in dimension-only mode.
		_saveConstraints = (object.Equals(formulaSaveDialogArg.ConstraintSavingUserSetting, BestmixConstraintSaving.Always) || (object.Equals(formulaSaveDialogArg.ConstraintSavingUserSetting, BestmixConstraintSaving.OnRequestDefaultYes) && MainFormula.ChangeManagement.ConstraintsChanged)) && ((dimensionOnly && base.Permissions.HasDataPermission(MainFormula.FormulaDimension, EntityPermission.Update, throwExceptionIfNoPermission: false)) || base.Permissions.HasDataPermission(MainFormula, EntityPermission.Update, throwExceptionIfNoPermission: false));
		CanChangeConstraintSaving = (!MainFormula.ChangeManagement.ConstraintsChanged || object.Equals(formulaSaveDialogArg.ConstraintSavingUserSetting, BestmixConstraintSaving.Always) || object.Equals(formulaSaveDialogArg.ConstraintSavingUserSetting, BestmixConstraintSaving.Never) || (dimensionOnly && !base.Permissions.HasDataPermission(MainFormula.FormulaDimension, EntityPermission.Update, throwExceptionIfNoPermission: false)) || !base.Permissions.HasDataPermission(MainFormula, EntityPermission.Update, throwExceptionIfNoPermission: false)) ? false : true;
		ShowConstraints = formulaSaveDialogArg.ShowConstraints;
		ShowSwing = formulaSaveDialogArg.ShowSwing;
		// Swing is changeable only when the swing changed and the setting is one of the three
		// asking or constraint-following options.
		CanChangeSwingSaving = MainFormula.ChangeManagement.SwingChanged && (object.Equals(formulaSaveDialogArg.SwingSavingUserSetting, BestmixSwingSaving.UseConstraintSettings) || object.Equals(formulaSaveDialogArg.SwingSavingUserSetting, BestmixSwingSaving.AskDefaultYes) || object.Equals(formulaSaveDialogArg.SwingSavingUserSetting, BestmixSwingSaving.AskDefaultNo));
		// Must come after _saveConstraints, since it reads SaveConstraints; swing starts saved
		// only when constraints are saved, the swing changed, and the setting is
		// UseConstraintSettings or AskDefaultYes.
		_saveSwing = SaveConstraints && MainFormula.ChangeManagement.SwingChanged && (object.Equals(formulaSaveDialogArg.SwingSavingUserSetting, BestmixSwingSaving.UseConstraintSettings) || object.Equals(formulaSaveDialogArg.SwingSavingUserSetting, BestmixSwingSaving.AskDefaultYes));
		ShowSubRecipesPart = formulaSaveDialogArg.ShowSubRecipesPart;
		// Needs the composition-state function permission, the permission to change to Fixed for
		// this formula type, and a user setting that counts as true when it reads as null.
		AllowSaveAsFixedSubRecipes = base.Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_SetCompositionStateInc) && HasPermissionForChangeRecipeState(BestmixFormulaCompositionState.Fixed) && base.UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_AllowSaveSubRecipesFixed.Name).FromJson<bool?>().GetValueOrDefault(defaultValue: true);
		AllowSaveAsManualSubRecipes = base.Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_SetCompositionStateInc) && HasPermissionForChangeRecipeState(BestmixFormulaCompositionState.Manual) && base.UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_AllowSaveSubRecipesManual.Name).FromJson<bool?>().GetValueOrDefault(defaultValue: true);
		// Set before the ask flags, whose setters raise CanConfirm, which reads this object.
		ReasonForChange = reasonForChange;
		AskReasonForChangeForConstraints = formulaSaveDialogArg.AskReasonForChangeForConstraints;
		AskReasonForChangeForComposition = formulaSaveDialogArg.AskReasonForChangeForComposition;
		AskReasonForChangeForParameters = formulaSaveDialogArg.AskReasonForChangeForParameters;
		AskReasonForChangeForRecipeDeclaration = formulaSaveDialogArg.AskReasonForChangeForRecipeDeclaration;
		AskReasonForChangeForGeneral = formulaSaveDialogArg.AskReasonForChangeForGeneral;
		AskReasonForChangeParameterSettings = formulaSaveDialogArg.AskReasonForChangeParameterSettings;
		AskReasonForChangeForAnalysisValues = formulaSaveDialogArg.AskReasonForChangeForAnalysisValues;
		AskReasonForChangeForAllergens = formulaSaveDialogArg.AskReasonForChangeForAllergens;
		AskReasonForChangeForClaims = formulaSaveDialogArg.AskReasonForChangeForClaims;
		// Stored last; it is read only later, in OnInitialized.
		_dimensionOnly = dimensionOnly;
	}

	/// <summary>
	/// Picks the Recipe or Ration permission pair for the requested state by comparing enum names;
	/// either the single-level or the multilevel permission is enough. A state other than Manual,
	/// Free or Fixed, or a formula of another type, is always allowed.
	/// </summary>
	private bool HasPermissionForChangeRecipeState(BestmixFormulaCompositionState compositionState)
	{
		return MainFormula switch
		{
			Recipe => (((NorrorelEnum)compositionState).Name == ((NorrorelEnum)BestmixFormulaCompositionState.Manual).Name) ? (base.Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ChangeToManualRecipe) || base.Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ChangeToManualMultilevelRecipe)) : ((((NorrorelEnum)compositionState).Name == ((NorrorelEnum)BestmixFormulaCompositionState.Free).Name) ? (base.Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ChangeToOptimizableRecipe) || base.Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ChangeToOptimizableMultilevelRecipe)) : ((((NorrorelEnum)compositionState).Name == ((NorrorelEnum)BestmixFormulaCompositionState.Fixed).Name) ? (base.Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ChangeToFixedRecipe) || base.Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ChangeToFixedMultilevelRecipe)) : true)), 
			Ration => (((NorrorelEnum)compositionState).Name == ((NorrorelEnum)BestmixFormulaCompositionState.Manual).Name) ? (base.Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_ChangeToManualRecipe) || base.Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_ChangeToManualMultilevelRecipe)) : ((((NorrorelEnum)compositionState).Name == ((NorrorelEnum)BestmixFormulaCompositionState.Free).Name) ? (base.Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_ChangeToOptimizableRecipe) || base.Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_ChangeToOptimizableMultilevelRecipe)) : ((((NorrorelEnum)compositionState).Name == ((NorrorelEnum)BestmixFormulaCompositionState.Fixed).Name) ? (base.Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_ChangeToFixedRecipe) || base.Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_ChangeToFixedMultilevelRecipe)) : true)), 
			_ => true, 
		};
	}

	public override async Task OnInitialized()
	{
		await base.OnInitialized();
		// The full form is built only when the sub-recipe part is shown, at least one save option
		// is allowed, and not in dimension-only mode; every other shown case falls through to the
		// message below.
		if (ShowSubRecipesPart && (AllowSaveAsFixedSubRecipes || AllowSaveAsManualSubRecipes))
		{
			if (!_dimensionOnly)
			{
				// The last choices come back from user settings, which the checkbox handlers
				// write; a missing value counts as false.
				SaveFixed = base.UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_SaveSubRecipesAsFixedInDialogWindow.Name).FromJson<bool?>().GetValueOrDefault();
				SaveManual = base.UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_SaveSubRecipesAsManualInDialogWindow.Name).FromJson<bool?>().GetValueOrDefault();
				// The All checks must run before CreateFormContext, because they fix the
				// checkboxes' visibility when the form is built.
				AllSubRecipesManual = _subRecipes.All((RecipeBase x) => x.CompositionStateIncName == ((NorrorelEnum)BestmixFormulaCompositionState.Manual).Name);
				AllSubRecipesFixed = _subRecipes.All((RecipeBase x) => x.CompositionStateIncName == ((NorrorelEnum)BestmixFormulaCompositionState.Fixed).Name);
				SubRecipeOptionsFormContext = CreateFormContext();
				return;
			}
		}
		if (ShowSubRecipesPart)
		{
			// When the part is shown but cannot be edited, only the list of changed sub-recipes is
			// displayed. When the part is not shown, SubRecipeOptionsFormContext stays unset.
			if ((!AllowSaveAsFixedSubRecipes && !AllowSaveAsManualSubRecipes) || _dimensionOnly)
			{
				SubRecipeOptionsFormContext = CreateMessageContext();
			}
		}
	}

	public bool SaveConstraints
	{
		get
		{
			return _saveConstraints;
		}
		set
		{
			if (_saveConstraints != value)
			{
				_saveConstraints = value;
				OnPropertyChanged(PropertyChangedEventArgsCache.ReasonForChangeVisible);
				OnPropertyChanged(PropertyChangedEventArgsCache.CanConfirm);
				OnPropertyChanged(PropertyChangedEventArgsCache.SaveConstraints);
				// Swing is never saved without constraints. The SaveSwing setter stops recursing
				// because it returns early when the value is unchanged.
				if (!_saveConstraints)
				{
					SaveSwing = false;
				}
			}
		}
	}

	public bool SaveSwing
	{
		get
		{
			return _saveSwing;
		}
		set
		{
			if (_saveSwing != value)
			{
				_saveSwing = value;
				OnPropertyChanged(PropertyChangedEventArgsCache.SaveSwing);
				// Turning swing on forces constraints on. That setter does not clear swing again,
				// because it only does so when constraints turn off.
				if (_saveSwing)
				{
					SaveConstraints = true;
				}
			}
		}
	}

	private NorrorelFormContext<FormulaSaveDialogViewModel> CreateFormContext()
	{
		NorrorelFormContext<FormulaSaveDialogViewModel> norrorelFormContext = new NorrorelFormContext<FormulaSaveDialogViewModel>();
		string message = "";
		// The label lists only sub-recipes whose CloneFromId is 0, one per line, and starts with a
		// line break.
		_subRecipes.Where((RecipeBase x) => x.CloneFromId == 0).ForEach(delegate(RecipeBase x)
		{
			message = message + "\n" + x;
		});
		norrorelFormContext.AddFieldLabel(message.AsToken());
		NorrorelTranslateToken changedSubRecipesTitle = BestmixToken.ErrMsg_ChangedSubRecipesTitle;
		// This variable is read when each checkbox is created, so reassigning it below gives the
		// second checkbox a different information text.
		NorrorelTranslateToken field_UsedWithFixedCompositionManualChangesNotPossible = BestmixToken.Field_UsedWithFixedCompositionManualChangesNotPossible;
		norrorelFormContext.AddFieldCheckBox(BestmixToken.Field_SaveTheseRecipesAsFixedRecipes, (FormulaSaveDialogViewModel x) => x.SaveFixed, delegate(bool arg)
		{
			// Checking one option clears the other, so fixed and manual are never both chosen;
			// unchecking leaves the other as it is. The new value is stored so the next dialog
			// starts with it.
			SaveManual = (arg ? (!arg) : SaveManual);
			base.UserSettingsService.Data.SetValueForKey(UserSettingKey.UserSettingsRecipe_SaveSubRecipesAsFixedInDialogWindow.Name, arg.ToJson());
			return Task.FromResult(result: true);
		}).WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.General, BestmixToken.Tooltip_FieldInformation.WithParams(changedSubRecipesTitle), field_UsedWithFixedCompositionManualChangesNotPossible, this))
			.WithHideClear(hideClear: true)
			.WithAllowNullInput(allowNullInput: false)
			.WithIsVisible(!AllSubRecipesFixed && AllowSaveAsFixedSubRecipes);
		field_UsedWithFixedCompositionManualChangesNotPossible = BestmixToken.Field_UsedWithManualCompositionManualChangesPossible;
		norrorelFormContext.AddFieldCheckBox(BestmixToken.Field_SaveTheseRecipesAsManualRecipes, (FormulaSaveDialogViewModel x) => x.SaveManual, delegate(bool arg)
		{
			// Mirrors the fixed handler: choosing manual clears fixed.
			SaveFixed = (arg ? (!arg) : SaveFixed);
			base.UserSettingsService.Data.SetValueForKey(UserSettingKey.UserSettingsRecipe_SaveSubRecipesAsManualInDialogWindow.Name, arg.ToJson());
			return Task.FromResult(result: true);
		}).WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.General, BestmixToken.Tooltip_FieldInformation.WithParams(changedSubRecipesTitle), field_UsedWithFixedCompositionManualChangesNotPossible, this))
			.WithHideClear(hideClear: true)
			.WithAllowNullInput(allowNullInput: false)
			.WithIsVisible(!AllSubRecipesManual && AllowSaveAsManualSubRecipes);
		norrorelFormContext.Entity = this;
		return norrorelFormContext;
	}

	private NorrorelFormContext<FormulaSaveDialogViewModel> CreateMessageContext()
	{
		NorrorelFormContext<FormulaSaveDialogViewModel> norrorelFormContext = new NorrorelFormContext<FormulaSaveDialogViewModel>();
		// Starts with the translated detail text and a blank line, then lists every changed
		// sub-recipe with no CloneFromId filter.
		string message = BestmixToken.ErrMsg_ChangedSubRecipesDetail.TokenTranslatedValue + "\n";
		_subRecipes.ForEach(delegate(RecipeBase x)
		{
			message += $"\n{x}";
		});
		norrorelFormContext.AddFieldLabel(message.AsToken());
		norrorelFormContext.Entity = this;
		return norrorelFormContext;
	}

	/// <summary>
	/// Runs the base confirm first, then the price check, which can stop the save. Only then does
	/// it write every choice into the argument and mark the dialog confirmed.
	/// </summary>
	public override async Task<bool> Confirm()
	{
		await base.Confirm();
		if (SavePrices && !(await CheckPermissionsPriceChanges()))
		{
			return false;
		}
		// Sub-recipe flags are written only when one option was chosen; otherwise the argument
		// keeps the values it had.
		if (ShowSubRecipesPart && (SaveFixed || SaveManual))
		{
			FormulaSaveDialogArg.SaveSubRecipes = true;
			FormulaSaveDialogArg.SaveSubrecipesAsManual = SaveManual;
			FormulaSaveDialogArg.SaveSubrecipesAsFixed = SaveFixed;
		}
		FormulaSaveDialogArg.SaveConstraints = SaveConstraints;
		FormulaSaveDialogArg.SaveSwing = SaveSwing;
		FormulaSaveDialogArg.SavePrices = SavePrices;
		// The reason is flagged for saving exactly when the dialog asked for one.
		FormulaSaveDialogArg.SaveReasonForChange = ReasonForChangeVisible;
		_confirmed = true;
		return true;
	}

	private async Task<bool> CheckPermissionsPriceChanges()
	{
		// The shared function returns JSON holding a list of ids; a null result and an empty list
		// both mean there is nothing to ask about.
		List<int> list = (await ExecuteSharedFunction(SharedFunction.FormulaCheckIngredientPricesPermissions, MainFormula)).Result.Json?.FromJson<List<int>>();
		if (list.IsNullOrEmpty())
		{
			return true;
		}
		// The ids are resolved as ingredients through the list cache, and their descriptions are
		// joined with "; " into the message.
		List<ListIngredient> list2 = base.ApiClient.ListObjectCache.Get<ListIngredient>(list);
		string textArg = string.Join("; ", list2.Select((ListIngredient i) => i.DescriptionOrNoDescription));
		NorrorelTranslateToken token = BestmixToken.MsgBox_FormulaSavePricesNoPermission.WithParams(textArg);
		// No is the default answer; any result other than true makes Confirm return false and
		// leaves the dialog open.
		return base.DialogProvider.ShowMessageBox(this, token, BestmixToken.MsgBox_SavePricesTitle, Norrorel.Framework.Frontend.Enums.MsgBoxButton.YesNoCancel, Norrorel.Framework.Frontend.Enums.MsgBoxImage.Question, showAsPopup: false, disableOwner: false, Norrorel.Framework.Frontend.Enums.MsgBoxResult.No) == true;
	}

	public override Task OnDeactivated(bool close)
	{
		// The reason text lives in the object the caller passed in, so it is cleared when the
		// dialog was not confirmed or no reason was asked for. Otherwise only trailing whitespace
		// is trimmed.
		if (!_confirmed || !ReasonForChangeVisible)
		{
			ReasonForChange.ReasonForChange = null;
		}
		else
		{
			ReasonForChange.ReasonForChange = ReasonForChange.ReasonForChange?.TrimEnd();
		}
		return base.OnDeactivated(close);
	}

	public override async Task<bool> CanClose()
	{
		// A dialog whose argument forbids cancel can close only after a successful Confirm.
		return await base.CanClose() && (CanCancel || _confirmed);
	}
}
