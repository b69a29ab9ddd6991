/*
 * Edit screen for an allergen. The header form gets a unit lookup limited to weight units and a
 * ManageValue checkbox, and a separate declaration form holds a multi-language rich-text fixed
 * text. OnAfterEntityOpened and OnAfterEntitySaved both work out whether ManageValue is locked,
 * and the checkbox reads that flag through a delegate. OnAfterEntityOpened also rebuilds the
 * declaration form. Tab validation maps only tab 0 to fields.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Management;

public class AllergenEditViewModel : EditViewModelBase<Allergen>, IHasTabIndexValidation
{
    private const int TabIndexGeneral = 0;

    /// <summary>
    /// One error flag per tab index, with ten slots no matter how many tabs this screen has.
    /// </summary>
    public bool[] TabErrors { get; } = new bool[10];

    private int selectedTabIndex;

    public int SelectedTabIndex
    {
        get => selectedTabIndex;
        set
        {
            if (selectedTabIndex == value)
            {
                return;
            }

            selectedTabIndex = value;
            NotifyOfPropertyChange(() => SelectedTabIndex);
        }
    }

    /// <summary>
    /// Checked again on every read, so the declaration section follows the current feature
    /// permissions.
    /// </summary>
    public bool IsDeclarationVisible => Permissions.HasFeature(BestmixFeature.ManageDeclaration);

    /// <summary>
    /// Null until CreateDeclarationFormContext runs from OnAfterEntityOpened, even though the type
    /// is non-nullable.
    /// </summary>
    private NorrorelFormContext<Allergen> declarationFormContext = null!;

    public NorrorelFormContext<Allergen> DeclarationFormContext
    {
        get => declarationFormContext;
        private set
        {
            if (Equals(declarationFormContext, value))
            {
                return;
            }

            declarationFormContext = value;
            NotifyOfPropertyChange(() => DeclarationFormContext);
        }
    }

    private bool isManageValueReadOnly;

    public bool IsManageValueReadOnly
    {
        get => isManageValueReadOnly;
        set
        {
            if (isManageValueReadOnly == value)
            {
                return;
            }

            isManageValueReadOnly = value;
            NotifyOfPropertyChange(() => IsManageValueReadOnly);
        }
    }

    public override Task OnAfterEntityOpened()
    {
        // Locked only when the entity is already stored and has ManageValue set. For example, a
        // new entity with ManageValue true stays editable until its first save.
        IsManageValueReadOnly = Entity.ManageValue && Entity.IsNotNew;
        // Raises the notification even when the setter skipped it because the value did not
        // change.
        NotifyOfPropertyChange(nameof(IsManageValueReadOnly));

        // Builds a fresh declaration form on every open and replaces the one from the previous
        // entity.
        CreateDeclarationFormContext();

        return base.OnAfterEntityOpened();
    }

    private const short FixedTextMaxLength = 800;

    private void CreateDeclarationFormContext()
    {
        NorrorelFormContext<Allergen> formContext = new(null);

        _ = formContext.AddFieldMultiLanguage(
            BestmixToken.Field_FixedText,
            x => x.FixedText,
            displayWidth: DisplayWidth.Width600)
            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(
                BestmixImage.Allergen,
                BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_FixedText),
                BestmixToken.UiLabel_FixedText_Info,
                this))
            .WithFooterText(BestmixToken.UiLabel_FixedText_Info)
            .WithAllowRichTextFormat(true)
            .WithMaxLength(FixedTextMaxLength);

        // Reads Entity through a delegate, so the form always binds to whatever entity is current
        // when it is evaluated.
        formContext.DynamicEntity = () => Entity;

        DeclarationFormContext = formContext;
    }

    public override async Task CustomizeHeaderFormContext(NorrorelFormContext<Allergen> formContext)
    {
        await base.CustomizeHeaderFormContext(formContext);

        var units = await ApiClient.GetListObjects<ListUnit>();
        // Keeps only units whose DomainSubTypeName equals the weight unit type name, so other
        // kinds of unit cannot be picked.
        NorrorelFilter<ListUnit> unitFilter = new(
            x => x.DomainSubTypeName,
            NorrorelFilterOperator.Equal,
            BestmixUnitType.WeightUnit.Name);

        _ = formContext.AddFieldForeignKeyLookup(
            this,
            this,
            BestmixToken.Field_Unit,
            x => x.Unit,
            units,
            unitFilter);

        // Read-only state is evaluated through a delegate, so later changes to
        // IsManageValueReadOnly take effect without rebuilding the form.
        _ = formContext.AddFieldCheckBox(
            BestmixToken.Field_ManageValue,
            x => x.ManageValue)
            .WithDynamicIsReadOnly(() => IsManageValueReadOnly);
    }

    public override Task OnAfterEntitySaved()
    {
        // Same rule as on open, so a new entity saved with ManageValue set becomes locked right
        // away.
        IsManageValueReadOnly = Entity.ManageValue && Entity.IsNotNew;
        NotifyOfPropertyChange(nameof(IsManageValueReadOnly));

        return base.OnAfterEntitySaved();
    }

    /// <summary>
    /// Tab 0 reports the fields bound in the header form, and every other index gives an empty
    /// list. HeaderFormContext is assumed to be built by then.
    /// </summary>
    public List<string> GetFieldsOnTab(int tabIndex) =>
        tabIndex switch
        {
            TabIndexGeneral => TabValidator.GetBoundFields(HeaderFormContext!),
            _ => [],
        };
}
