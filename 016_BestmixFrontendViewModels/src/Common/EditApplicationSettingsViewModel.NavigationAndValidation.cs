/*
 * Builds the settings dialog's side navigation, shows one settings section at a time, and gathers
 * validation state across the many form contexts that make up the dialog. CreateNavigationItems
 * produces a single list whose entries all route to NavSelected, and NavSelected switches the
 * section visibility flags from the clicked item's token. HasValidationErrors and ValidationErrors
 * read the same form contexts, so a context that is not yet created counts as invalid in the first
 * but adds nothing to the second. The four async table checks ask the server for counts or flags
 * and show a warning box before a setting may be turned on.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Navigation;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using System;
using System.Buffers;
using System.CodeDom.Compiler;
using System.Collections.Concurrent;
using System.Collections.Frozen;
using System.Collections.Immutable;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Numerics;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Security.Claims;
using System.Text.Json;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Jaldatia.Launcher.Shared;


namespace Bestmix.Frontend.ViewModels.Common
{
    public sealed partial class EditApplicationSettingsViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
    {
        /// <summary>
        /// Returns one collection holding one list, so the dialog shows a flat menu; the order of
        /// the Add calls is the order the user sees, and items tied to a feature or permission are
        /// left out entirely rather than disabled.
        /// </summary>
        public NorrorelNavigationItemCollection CreateNavigationItems()
        {
            var cfgNavCol = new NorrorelNavigationItemCollection();

            // The root list takes the plural token and image of the application-setting domain
            // type for its own caption, though the header is hidden further down.
            var rootNav = new NorrorelNavigationItemList(BestmixDomainType.ApplicationSetting.TranslateTokenPlural, BestmixDomainType.ApplicationSetting.Image);

            // Every item passes NavSelected as its callback, and NavSelected tells the items apart
            // only by the token given here, so a new item needs a matching token comparison there.
            rootNav.NavItems.Add(new NorrorelNavigationItem(NorrorelTranslateToken.Navigation_General, NorrorelImage.General, NavSelected));
            rootNav.NavItems.Add(new NorrorelNavigationItem(BestmixToken.Navigation_BaseUnits, BestmixImage.Unit, NavSelected));
            rootNav.NavItems.Add(new NorrorelNavigationItem(BestmixToken.Navigation_CodeSettings, BestmixImage.CodeSetting, NavSelected));
            rootNav.NavItems.Add(new NorrorelNavigationItem(BestmixToken.Navigation_Recipe, BestmixImage.Recipe, NavSelected));

            // The Ration entry appears only with the Feed feature; the other gated entries follow
            // the same pattern, while General, Base Units, Code Settings, Recipe, Ingredient,
            // Connectors, Global Reporting and Helpdesk are always added.
            if (Permissions.HasFeature(BestmixFeature.Feed))
            {
                rootNav.NavItems.Add(new NorrorelNavigationItem(BestmixToken.Navigation_Ration, BestmixImage.Ration, NavSelected));
            }

            rootNav.NavItems.Add(new NorrorelNavigationItem(BestmixToken.Navigation_Ingredient, BestmixImage.Ingredient, NavSelected));

            if (Permissions.HasFeature(BestmixFeature.ManageProducts))
            {
                rootNav.NavItems.Add(new NorrorelNavigationItem(BestmixToken.Navigation_Product, BestmixImage.Product, NavSelected));
            }

            // Either of the two Multiblend features is enough to show the Multiblend entry.
            if (Permissions.HasFeature(BestmixFeature.MultiblendSilver) || Permissions.HasFeature(BestmixFeature.MultiblendGold))
            {
                rootNav.NavItems.Add(new NorrorelNavigationItem(BestmixToken.Navigation_Multiblend, BestmixImage.RecipeMultiblend, NavSelected));
            }

            if (Permissions.HasFeature(BestmixFeature.EvaluationOptimization))
            {
                rootNav.NavItems.Add(new NorrorelNavigationItem(BestmixToken.Navigation_EvaluationOptimization, BestmixImage.Optimize, NavSelected));
            }

            if (Permissions.HasFeature(BestmixFeature.Procision))
            {
                rootNav.NavItems.Add(new NorrorelNavigationItem(BestmixToken.Navigation_Procision, BestmixImage.Procision, NavSelected));
            }

            rootNav.NavItems.Add(new NorrorelNavigationItem(BestmixToken.Navigation_Connectors, BestmixImage.Connectors, NavSelected));

            // Audit Trail needs both the feature and the specific function permission; having only
            // one of them hides the entry.
            if (Permissions.HasFeature(BestmixFeature.ManageAuditTrail)
                && Permissions.HasFunctionPermission(BestmixFunctionPermission.ApplicationSetting_AuditTrail))
            {
                rootNav.NavItems.Add(new NorrorelNavigationItem(BestmixToken.Navigation_AuditTrail, NorrorelImage.AuditTrail, NavSelected));
            }

            rootNav.NavItems.Add(new NorrorelNavigationItem(BestmixToken.Navigation_GlobalReporting, BestmixImage.GlobalReporting, NavSelected));


            // On-Premise depends on a property of this view model rather than on a feature check.
            if (IsOnPremiseAvailable)
            {
                rootNav.NavItems.Add(new NorrorelNavigationItem(BestmixToken.Navigation_OnPremise, BestmixImage.OnPremise, NavSelected));
            }

            rootNav.NavItems.Add(new NorrorelNavigationItem(BestmixToken.Navigation_Helpdesk, BestmixImage.CustomerPortal, NavSelected));

            // System Info is shown only when the user holds full data permission and full function
            // permission together.
            if (Permissions.HasFullDataPermission && Permissions.HasFullFunctionPermission)
            {
                rootNav.NavItems.Add(new NorrorelNavigationItem(BestmixToken.Navigation_SystemInfo, BestmixImage.ApplicationSettings, NavSelected));
            }

            // With the header hidden, the items appear without the list caption above them.
            rootNav.HeaderVisible = false;
            cfgNavCol.Add(rootNav);



            return cfgNavCol;
        }

        /// <summary>
        /// Sets each section flag to whether the clicked token is its own, so exactly one flag
        /// becomes true for a known token. A token that matches none of them leaves every section
        /// hidden.
        /// </summary>
        private Task NavSelected(NorrorelNavigationItemBase arg)
        {
            // Every flag is reassigned on each call, which also clears the section that was
            // visible before.
            this.GeneralVisible = arg.Token == NorrorelTranslateToken.Navigation_General;
            this.BaseUnitsVisible = arg.Token == BestmixToken.Navigation_BaseUnits;
            this.CodeSettingsVisible = arg.Token == BestmixToken.Navigation_CodeSettings;
            this.RecipeVisible = arg.Token == BestmixToken.Navigation_Recipe;
            this.RationVisible = arg.Token == BestmixToken.Navigation_Ration;
            this.IngredientVisible = arg.Token == BestmixToken.Navigation_Ingredient;
            this.ProductVisible = arg.Token == BestmixToken.Navigation_Product;
            this.MultiblendVisible = arg.Token == BestmixToken.Navigation_Multiblend;
            this.EvaluationOptimizationVisible = arg.Token == BestmixToken.Navigation_EvaluationOptimization;
            this.ProcisionVisible = arg.Token == BestmixToken.Navigation_Procision;
            this.AuditTrailVisible = arg.Token == BestmixToken.Navigation_AuditTrail;
            this.GlobalReportingVisible = arg.Token == BestmixToken.Navigation_GlobalReporting;
            this.OnPremiseVisible = arg.Token == BestmixToken.Navigation_OnPremise;
            this.ConnectorsVisible = arg.Token == BestmixToken.Navigation_Connectors;
            this.HelpdeskVisible = arg.Token == BestmixToken.Navigation_Helpdesk;
            this.SystemInfoVisible = arg.Token == BestmixToken.Navigation_SystemInfo;

            // Both environment flags are read again from the current application on every
            // navigation, not only once, so they reflect its state at the time of the click.
            this.IsDevEnvironment = NorrorelApplication.CurrentApplication.IsDevEnvironment;
            this.IsInternalScope = NorrorelApplication.CurrentApplication.IsInternalScope;

            return Task.CompletedTask;
        }

        /// <summary>
        /// Confirm stays disabled while a busy operation is running, so a save or load cannot be
        /// confirmed mid-way.
        /// </summary>
        public override bool CanConfirm
        {
            get
            {
                return !BusyStatus.IsBusy;
            }
        }

        public override bool CanCancel
        {
            get
            {
                return !BusyStatus.IsBusy;
            }
        }

        /// <summary>
        /// True unless every listed form context exists and is valid and the other conditions hold;
        /// the getter inverts one large AND expression.
        /// </summary>
        public override bool HasValidationErrors
        {
            get
            {
                // Each `?.IsValid == true` test fails when its context is null, so a context not
                // yet created blocks confirmation. The Helpdesk form is exempt when helpdesk
                // reporting is off: with EnableHelpdeskReporting false, even a null or invalid
                // HelpdeskFormContext passes. The expression also requires
                // WorkingCopy.ProductVersionStart to be above zero, so a value of 0 counts as an
                // error with no form field behind it.
                if (GeneralFormContext?.IsValid == true && GeneralAdditionalFormContext?.IsValid == true && MaintenanceFormContext?.IsValid == true
                    && GeneralSingleblendSolverFormContext?.IsValid == true && BaseUnitsFormContext?.IsValid == true 
                    && IsValidCodeSettingsGridContext
                    && EvaluationOptimizationSettingsFormContext?.IsValid == true
                    && MySfrConnectorFormContext?.IsValid == true && CalveTixFormContext?.IsValid == true && SustellFormContext?.IsValid == true
                    && MyAfzConnectorFormContext?.IsValid == true && MyCvbConnectorFormContext?.IsValid == true
                    && MyLivestockConnectorFormContext?.IsValid == true && MyFeedPrintFormContext?.IsValid == true
                    && (HelpdeskFormContext?.IsValid == true || !EnableHelpdeskReporting)
                    && WorkingCopy.ProductVersionStart > 0
                    && AuditTrailIngredientFormContext?.IsValid == true
                    && AuditTrailRecipeFormContext?.IsValid == true && AuditTrailProductionOrderFormContext?.IsValid == true
                    && GlobalReportingFormContext?.IsValid == true
                    && RecipeDeclarationSettingsFormContext?.IsValid == true && ProductTagFormContext?.IsValid == true && OnPremiseFormContext?.IsValid == true)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Merges the field errors of the listed form contexts into one new collection each time
        /// the property is read.
        /// </summary>
        public override NorrorelFieldErrors ValidationErrors
        {
            get
            {
                var errors = new NorrorelFieldErrors();

                // A null context adds an empty error set, so the merge never fails on missing
                // contexts and simply reports nothing for them.
                errors.AddErrors(this.GeneralFormContext?.FieldErrors ?? new NorrorelFieldErrors());
                errors.AddErrors(this.GeneralAdditionalFormContext?.FieldErrors ?? new NorrorelFieldErrors());
                errors.AddErrors(this.MaintenanceFormContext?.FieldErrors ?? new NorrorelFieldErrors());
                errors.AddErrors(GeneralSingleblendSolverFormContext?.FieldErrors ?? new NorrorelFieldErrors());
                errors.AddErrors(BaseUnitsFormContext?.FieldErrors ?? new NorrorelFieldErrors());

                errors.AddErrors(EvaluationOptimizationSettingsFormContext?.FieldErrors ?? new NorrorelFieldErrors());
                errors.AddErrors(MySfrConnectorFormContext?.FieldErrors ?? new NorrorelFieldErrors());
                errors.AddErrors(CalveTixFormContext?.FieldErrors ?? new NorrorelFieldErrors());
                errors.AddErrors(SustellFormContext?.FieldErrors ?? new NorrorelFieldErrors());
                errors.AddErrors(MyAfzConnectorFormContext?.FieldErrors ?? new NorrorelFieldErrors());
                errors.AddErrors(MyCvbConnectorFormContext?.FieldErrors ?? new NorrorelFieldErrors());
                errors.AddErrors(MyLivestockConnectorFormContext?.FieldErrors ?? new NorrorelFieldErrors());
                errors.AddErrors(MyFeedPrintFormContext?.FieldErrors ?? new NorrorelFieldErrors());
                errors.AddErrors(AuditTrailIngredientFormContext?.FieldErrors ?? new NorrorelFieldErrors());
                errors.AddErrors(AuditTrailRecipeFormContext?.FieldErrors ?? new NorrorelFieldErrors());
                errors.AddErrors(AuditTrailProductionOrderFormContext?.FieldErrors ?? new NorrorelFieldErrors());
                errors.AddErrors(GlobalReportingFormContext?.FieldErrors ?? new NorrorelFieldErrors());
                errors.AddErrors(OnPremiseFormContext?.FieldErrors ?? new NorrorelFieldErrors());

                return errors;
            }
        }

        /// <summary>
        /// Returns true only when the server reports zero Dimension records; a non-zero count shows
        /// a warning and returns false.
        /// </summary>
        private async Task<bool> IsDimensionTableEmpty()
        {
            // The empty Dimension instance tells the generic count function which domain type to
            // count.
            var response = await this.ExecuteFunction(NorrorelApiFunction.GetDomainObjectsCount, new Dimension());

            if (response.Success)
            {
                // The count arrives as JSON and is parsed as an int.
                var cnt = response.Result.Json.FromJson<int>();

                // For a count of 3, this shows the "use dimensions is not allowed" warning and
                // falls through to return false; for a count of 0, it returns true with no
                // message. A failed call also yields false, without a message.
                if (cnt != 0)
                {
                    this.DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_UseDimensionsIsNotAllowed, BestmixApplicationSettingKey.UseDimensions.TranslateToken, MsgBoxButton.Ok, MsgBoxImage.Warning);
                }
                else
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same check as IsDimensionTableEmpty but for Article records: zero gives true, any count
        /// gives the articles warning and false, and a failed call gives false.
        /// </summary>
        private async Task<bool> IsArticleTableEmpty()
        {
            var response = await this.ExecuteFunction(NorrorelApiFunction.GetDomainObjectsCount, new Article());

            if (response.Success)
            {
                var cnt = response.Result.Json.FromJson<int>();

                if (cnt != 0)
                {
                    this.DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_UseArticlesIsNotAllowed, BestmixApplicationSettingKey.UseArticles.TranslateToken, MsgBoxButton.Ok, MsgBoxImage.Warning);
                }
                else
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The polarity is the reverse of the table checks: true means premix recipes or templates
        /// exist, and the premix setting must then be refused.
        /// </summary>
        private async Task<bool> AnyPremixRecipesOrTemplates()
        {
            // Uses a dedicated API function instead of the generic count, passing an empty
            // RecipeTemplate.
            var response = await this.ExecuteFunction(ApiFunction.AnyPremixRecipesOrTemplates, new RecipeTemplate());

            if (response.Success)
            {
                // A successful reply of false means there are no premix recipes or templates, so
                // the method returns false with no warning.
                if (!response.Result.Json.FromJson<bool>())
                {
                    return false;
                }

                // Reached when the server reports existing premixes; the warning is shown before
                // the method returns true.
                this.DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_UsePremixesIsNotAllowed, BestmixApplicationSettingKey.UsePremix.TranslateToken, MsgBoxButton.Ok, MsgBoxImage.Warning);
            }

            return true;
        }

        /// <summary>
        /// Same check as IsDimensionTableEmpty but for ApprovalRole records, showing the
        /// approval-roles warning when any exist.
        /// </summary>
        private async Task<bool> IsApprovalRoleTableEmpty()
        {
            var response = await this.ExecuteFunction(NorrorelApiFunction.GetDomainObjectsCount, new ApprovalRole());

            if (response.Success)
            {
                var cnt = response.Result.Json.FromJson<int>();

                if (cnt != 0)
                {
                    this.DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_UseApprovalRolesIsNotAllowed, BestmixApplicationSettingKey.UseApprovalRoles.TranslateToken, MsgBoxButton.Ok, MsgBoxImage.Warning);
                }
                else
                {
                    return true;
                }
            }

            return false;
        }
    }
}
