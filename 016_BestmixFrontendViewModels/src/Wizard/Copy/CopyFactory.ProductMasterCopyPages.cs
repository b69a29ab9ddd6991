/*
 * Builds the ordered list of wizard pages for copying each kind of domain entity, and provides two
 * static entry points that run a copy through a generic method chosen by reflection. Each page
 * builder reads copyContext.CopyMethod and, depending on it, adds a page that picks the target
 * entity or a template page, and then always appends the kind's field-editing page as the last
 * page. The builders do no asynchronous work and return completed tasks. The Copy overloads bind a
 * new CopyFactory to the calling view model and the source, invoke GenericCopy with the source's
 * mapped domain and list types, and clear the factory's references afterwards. A handled
 * NorrorelException makes them return null.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums.PermissionVersions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Packaging;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainObjects.SyncTenants;
using Bestmix.Domain.Enums;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Dtos.Copy;
using Bestmix.Frontend.ViewModels.Wizard.Copy.Articles;
using Bestmix.Frontend.ViewModels.Wizard.Copy.Common;
using Bestmix.Frontend.ViewModels.Wizard.Copy.Contracts;
using Bestmix.Frontend.ViewModels.Wizard.Copy.Coefficients;
using Bestmix.Frontend.ViewModels.Wizard.Copy.Packagings;
using Bestmix.Frontend.ViewModels.Wizard.Copy.ProductMasters;
using Bestmix.Frontend.ViewModels.Wizard.Copy.ProductionRules;
using Bestmix.Frontend.ViewModels.Wizard.Copy.Lots;
using Bestmix.Frontend.ViewModels.Wizard.Copy.SecurityRoles;
using Bestmix.Frontend.ViewModels.Wizard.Copy.TaskDefinitions;
using Bestmix.Frontend.ViewModels.Wizard.Generic;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy
{
    public partial class CopyFactory
    {
        /// <summary>
        /// Page order: a target-selection page (CopyToExisting) or a template page (any other
        /// method), then the field-editing page. TDomain is not used in the body; TList must carry
        /// a customer so the selection page can be filtered by customer.
        /// </summary>
        private Task<List<IWizardPageViewModel>> CreateCopyPagesForProductMaster<TDomain, TList>(CopyContext<ProductMaster> copyContext)
            where TDomain : class, IDomainObject, new()
            where TList : class, IListObject, IHasCustomer
        {
            var res = new List<IWizardPageViewModel>();
            // Non-null only for CopyToNewCustomerSpecific; see CreateCustomerFilter.
            var customerFilter = CreateCustomerFilter(copyContext.CopyMethod);

            // Limits the candidate targets to list rows whose CustomerId equals the source's. The
            // cast requires the source entity to implement IHasCustomerId, otherwise it throws
            // InvalidCastException before any page is added.
            if (copyContext.CopyMethod is CopyMethod.CopyToExisting)
            {
                var samCustomerFilter = new NorrorelFilter<TList>(x => x.CustomerId, NorrorelFilterOperator.Equal, ((IHasCustomerId)copyContext.SourceEntity).CustomerId);

                res.Add(new SelectEntityToCopyToViewModel<ProductMaster, TList>(copyContext, ViewModel.TabManager, samCustomerFilter));
            }

            // The complement of the branch above, so exactly one of the two pages is added for any
            // copy method.
            if (copyContext.CopyMethod is not CopyMethod.CopyToExisting)
            {
                // CopyToNew shows templates of the General permission version, and every other
                // non-existing method, for example CopyToNewCustomerSpecific, shows Customer
                // templates. The set holds a single name.
                var viewFilter = new HashSet<string> { copyContext.CopyMethod == CopyMethod.CopyToNew ? HasCustomerPermissionVersion.General.Name : HasCustomerPermissionVersion.Customer.Name };
                res.Add(new SelectProductMasterTemplateViewModel(copyContext.TargetEntity, viewFilter));
            }

            // The customer filter goes to the field page, so only a customer-specific copy passes
            // a filter and the other methods pass null.
            res.Add(new ProductMasters.ChangeProductMasterFieldsViewModel(copyContext, customerFilter));

            return Task.FromResult(res);
        }

        /// <summary>
        /// Yields one page, or two for CopyToExisting, where the unfiltered target selection (null
        /// filter) comes first. The same shape is repeated by most builders below.
        /// </summary>
        private Task<List<IWizardPageViewModel>> CreateCopyPagesForCoefficient<TDomain, TList>(CopyContext<Coefficient> copyContext)
            where TDomain : class, IDomainObject, new()
            where TList : class, IListObject
        {
            var res = new List<IWizardPageViewModel>();

            if (copyContext.CopyMethod == CopyMethod.CopyToExisting)
            {
                res.Add(new SelectEntityToCopyToViewModel<Coefficient, TList>(copyContext, ViewModel.TabManager, null));
            }

            res.Add(new Coefficients.ChangeCoefficientFieldsViewModel(copyContext));

            return Task.FromResult(res);
        }

        private Task<List<IWizardPageViewModel>> CreateCopyPagesForPackaging<TDomain, TList>(CopyContext<LotPackaging> copyContext)
            where TDomain : class, IDomainObject, new()
            where TList : class, IListObject
        {
            var res = new List<IWizardPageViewModel>();

            if (copyContext.CopyMethod == CopyMethod.CopyToExisting)
            {
                res.Add(new SelectEntityToCopyToViewModel<LotPackaging, TList>(copyContext, ViewModel.TabManager, null));
            }

            res.Add(new Packagings.ChangeLotPackagingFieldsViewModel(copyContext));

            return Task.FromResult(res);
        }

        private Task<List<IWizardPageViewModel>> CreateCopyPagesForProductionRule<TDomain, TList>(CopyContext<ProductionRule> copyContext)
            where TDomain : class, IDomainObject, new()
            where TList : class, IListObject
        {
            var res = new List<IWizardPageViewModel>();

            if (copyContext.CopyMethod == CopyMethod.CopyToExisting)
            {
                res.Add(new SelectEntityToCopyToViewModel<ProductionRule, TList>(copyContext, ViewModel.TabManager, null));
            }

            res.Add(new ProductionRules.ChangeProductionRuleFieldsViewModel(copyContext));

            return Task.FromResult(res);
        }
        /// <summary>
        /// Lots also get a template page, but only for CopyToNew. Any method other than CopyToNew
        /// and CopyToExisting yields just the field page, so the result holds one or two pages.
        /// </summary>
        private Task<List<IWizardPageViewModel>> CreateCopyPagesForLot<TDomain, TList>(CopyContext<Lot> copyContext)
            where TDomain : class, IDomainObject, new()
            where TList : class, IListObject
        {
            var res = new List<IWizardPageViewModel>();

            if (copyContext.CopyMethod == CopyMethod.CopyToNew)
            {
                res.Add(new Lots.SelectLotTemplateViewModel(copyContext.TargetEntity));
            }

            if (copyContext.CopyMethod == CopyMethod.CopyToExisting)
            {
                res.Add(new SelectEntityToCopyToViewModel<Lot, TList>(copyContext, ViewModel.TabManager, null));
            }

            res.Add(new Lots.ChangeLotFieldsViewModel(copyContext));
            return Task.FromResult(res);
        }

        /// <summary>
        /// Unlike the generic builders, the list type is fixed to ListContract. The capacity of 2
        /// matches the most pages this method can add: one from the switch plus the field page.
        /// </summary>
        private Task<List<IWizardPageViewModel>> CreateCopyPagesForContract(CopyContext<Contract> copyContext)
        {
            var res = new List<IWizardPageViewModel>(2);
            // Methods without a case fall through with no extra page.
            switch (copyContext.CopyMethod)
            {
                case CopyMethod.CopyToNew:
                    res.Add(new SelectContractTemplateViewModel(copyContext.TargetEntity));
                    break;
                case CopyMethod.CopyToExisting:
                    res.Add(new SelectEntityToCopyToViewModel<Contract, ListContract>(copyContext, ViewModel.TabManager, null));
                    break;
            }

            res.Add(new ChangeContractFieldsViewModel(copyContext));
            return Task.FromResult(res);
        }

        /// <summary>
        /// Only the list type is generic here, because the page types do not need a domain type
        /// parameter.
        /// </summary>
        private Task<List<IWizardPageViewModel>> CreateCopyPagesForArticle<TList>(CopyContext<Article> copyContext)
            where TList : class, IListObject
        {
            var res = new List<IWizardPageViewModel>();

            if (copyContext.CopyMethod == CopyMethod.CopyToExisting)
            {
                res.Add(new SelectEntityToCopyToViewModel<Article, TList>(copyContext, ViewModel.TabManager, null));
            }

            res.Add(new ChangeArticleFieldsViewModel(copyContext));
            return Task.FromResult(res);
        }

        private Task<List<IWizardPageViewModel>> CreateCopyPagesForSyncConfiguration<TList>(CopyContext<SyncConfiguration> copyContext)
            where TList : class, IListObject
        {
            var res = new List<IWizardPageViewModel>();

            if (copyContext.CopyMethod == CopyMethod.CopyToExisting)
            {
                res.Add(new SelectEntityToCopyToViewModel<SyncConfiguration, TList>(copyContext, ViewModel.TabManager, null));
            }

            res.Add(new SyncTenants.ChangeSyncConfigurationFieldsViewModel(copyContext));
            return Task.FromResult(res);
        }

        private Task<List<IWizardPageViewModel>> CreateCopyPagesForRecipePricelist<TDomain, TList>(CopyContext<RecipePricelist> copyContext)
            where TDomain : class, IDomainObject, new()
            where TList : class, IListObject
        {
            var res = new List<IWizardPageViewModel>();

            if (copyContext.CopyMethod == CopyMethod.CopyToExisting)
            {
                res.Add(new SelectEntityToCopyToViewModel<RecipePricelist, TList>(copyContext, ViewModel.TabManager, null));
            }

            res.Add(new RecipePricelists.ChangeRecipePricelistFieldsViewModel(copyContext));


            return Task.FromResult(res);
        }

        /// <summary>
        /// The domain type is fully qualified because a PushPullFramework namespace segment is also
        /// in scope, which is where the field view model is taken from.
        /// </summary>
        private Task<List<IWizardPageViewModel>> CreateCopyPagesForPushPullFramework<TDomain, TList>(CopyContext<Bestmix.Domain.DomainObjects.PushPullFramework> copyContext)
            where TDomain : class, IDomainObject, new()
            where TList : class, IListObject
        {
            var res = new List<IWizardPageViewModel>();

            if (copyContext.CopyMethod == CopyMethod.CopyToExisting)
            {
                res.Add(new SelectEntityToCopyToViewModel<Bestmix.Domain.DomainObjects.PushPullFramework, TList>(copyContext, ViewModel.TabManager, null));
            }

            res.Add(new PushPullFramework.ChangePushPullFrameworkFieldsViewModel(copyContext));

            return Task.FromResult(res);
        }

        private Task<List<IWizardPageViewModel>> CreateCopyPagesForServing<TDomain, TList>(CopyContext<Serving> copyContext)
            where TDomain : class, IDomainObject, new()
            where TList : class, IListObject
        {
            var res = new List<IWizardPageViewModel>();

            if (copyContext.CopyMethod == CopyMethod.CopyToExisting)
            {
                res.Add(new SelectEntityToCopyToViewModel<Serving, TList>(copyContext, ViewModel.TabManager, null));
            }

            res.Add(new Formulas.ChangeServingFieldsViewModel(copyContext));

            return Task.FromResult(res);
        }

        /// <summary>
        /// Returns a ListCustomer filter comparing Id against -1 with GreaterThan for
        /// CopyToNewCustomerSpecific, and null for every other method. Being static, it depends
        /// only on the copy method.
        /// </summary>
        private static NorrorelFilter<ListCustomer>? CreateCustomerFilter(CopyMethod copyMethod)
        {
            return copyMethod != CopyMethod.CopyToNewCustomerSpecific ? null : new NorrorelFilter<ListCustomer>(x => x.Id, NorrorelFilterOperator.GreaterThan, -1);
        }
        private Task<List<IWizardPageViewModel>> CreateCopyPagesForTaskDefinition<TDomain, TList>(CopyContext<TaskDefinition> copyContext)
            where TDomain : class, IDomainObject, new()
            where TList : class, IListObject
        {
            var res = new List<IWizardPageViewModel>();

            if (copyContext.CopyMethod == CopyMethod.CopyToExisting)
            {
                res.Add(new SelectEntityToCopyToViewModel<TaskDefinition, TList>(copyContext, ViewModel.TabManager, null));
            }

            res.Add(new ChangeTaskDefinitionFieldsViewModel(copyContext));

            return Task.FromResult(res);
        }

        private Task<List<IWizardPageViewModel>> CreateCopyPagesForPackagingMaterial<TDomain, TList>(CopyContext<PackagingMaterial> copyContext)
            where TDomain : class, IDomainObject, new()
            where TList : class, IListObject
        {
            var res = new List<IWizardPageViewModel>();

            // The two checks cannot both hold because they test one value: CopyToExisting gives
            // the selection page, CopyToNew gives the template page, and other methods give
            // neither.
            if (copyContext.CopyMethod == CopyMethod.CopyToExisting)
            {
                res.Add(new SelectEntityToCopyToViewModel<PackagingMaterial, TList>(copyContext, ViewModel.TabManager, null));
            }

            if (copyContext.CopyMethod == CopyMethod.CopyToNew)
            {
                res.Add(new Packagings.SelectPackagingMaterialTemplateViewModel(copyContext.TargetEntity));
            }

            res.Add(new Packagings.ChangePackagingMaterialFieldsViewModel(copyContext));

            return Task.FromResult(res);
        }

        private Task<List<IWizardPageViewModel>> CreateCopyPagesForSecurityRole<TDomain, TList>(CopyContext<SecurityRole> copyContext)
            where TDomain : class, IDomainObject, new()
            where TList : class, IListObject
        {
            var res = new List<IWizardPageViewModel>();

            if (copyContext.CopyMethod == CopyMethod.CopyToExisting)
            {
                res.Add(new SelectEntityToCopyToViewModel<SecurityRole, TList>(copyContext, ViewModel.TabManager, null));
            }

            res.Add(new ChangeSecurityRoleFieldsViewModel(copyContext));

            return Task.FromResult(res);
        }

        /// <summary>
        /// Fallback for kinds without a dedicated builder. It uses the generic field-editing page
        /// typed by TDomain, so any domain type with a matching list type works.
        /// </summary>
        private Task<List<IWizardPageViewModel>> CreateNonSpecificCopyPages<TDomain, TList>(CopyContext<TDomain> copyContext)
            where TDomain : class, IDomainObject, new()
            where TList : class, IListObject
        {
            var res = new List<IWizardPageViewModel>();

            if (copyContext.CopyMethod is CopyMethod.CopyToExisting)
            {
                res.Add(new SelectEntityToCopyToViewModel<TDomain, TList>(copyContext, ViewModel.TabManager, null));
            }

            res.Add(new ChangeEntityFieldsViewModel<TDomain>(copyContext));

            return Task.FromResult(res);
        }

        /// <summary>
        /// Copies an entity picked from a list. The domain and list types are not known at compile
        /// time, so they are read from the list object's mapping and bound to GenericCopy at run
        /// time.
        /// </summary>
        public static async Task<IDomainObject?> Copy(ViewModelBase origin, IListObject sourceEntity, CopyArg arg)
        {
            // The factory holds origin and sourceEntity for the duration of this call. Its page
            // builders read ViewModel.TabManager, so ViewModel must stay set until the copy
            // completes.
            var factory = new CopyFactory(origin, sourceEntity);

            // GetMethod without binding flags finds only public members, and the name must be
            // unique, otherwise AmbiguousMatchException is thrown. If no such method exists, the
            // null-forgiving operator turns that into a NullReferenceException. The type arguments
            // are passed in the order domain type, then list type.
            var genericMethod = typeof(CopyFactory).GetMethod("GenericCopy")!.MakeGenericMethod(sourceEntity.GetMappedDomainType().DomainObjectType, sourceEntity.GetMappedDomainType().ListObjectType);

            IDomainObject? copiedEntity = null;
            try
            {
                // The invoke result is cast to Task<IDomainObject?>, so GenericCopy must keep
                // returning exactly that task type. Only NorrorelException is handled here; any
                // other exception, including one raised while binding the reflective call, reaches
                // the caller.
                copiedEntity = await (Task<IDomainObject?>)genericMethod.Invoke(factory, new object[] { arg })!;

                return copiedEntity;
            }
            catch (NorrorelException e)
            {
                ExceptionHandler.Handle(e);
            }
            finally
            {
                // Runs on success and on failure. On the success path copiedEntity is already
                // assigned when return executes, so the copied entity is closed through the API
                // client before the caller receives it.
                if (copiedEntity is not null)
                {
                    await origin.ApiClient.Close(copiedEntity);
                }
                // Releases the factory's references to the view model and the source once the copy
                // ends. Nothing uses the factory after this point.
                factory.ViewModel = null!;
                factory.SourceEntity = null!;
            }

            // Reached only after a handled NorrorelException. copiedEntity is still null then,
            // because the assignment above never completed, so callers receive null on a business
            // error.
            return copiedEntity;
        }


        /// <summary>
        /// Variant for an already-loaded domain object. Instead of taking a caller-supplied
        /// CopyArg, it builds one with SaveAsCustomerSpecific or SaveAs from the flag. Unlike the
        /// list-object overload, its finally block does not close the copied entity.
        /// </summary>
        public static async Task<IDomainObject?> Copy(ViewModelBase origin, IDomainObject fullSourceEntity, bool isCustomerSpecific)
        {
            var factory = new CopyFactory(origin, fullSourceEntity);

            var genericMethod = typeof(CopyFactory).GetMethod("GenericCopy")!.MakeGenericMethod(fullSourceEntity.GetMappedDomainType().DomainObjectType, fullSourceEntity.GetMappedDomainType().ListObjectType);

            IDomainObject? copiedEntity = null;
            try
            {
                // For example, isCustomerSpecific = true produces new
                // CopyArg(CopyMethod.SaveAsCustomerSpecific), and false produces
                // CopyMethod.SaveAs.
                copiedEntity = await (Task<IDomainObject?>)genericMethod.Invoke(factory, new object[] { new CopyArg(isCustomerSpecific ? CopyMethod.SaveAsCustomerSpecific : CopyMethod.SaveAs) })!;
                return copiedEntity;
            }
            catch (NorrorelException e)
            {
                ExceptionHandler.Handle(e);
            }
            finally
            {
                factory.ViewModel = null!;
                factory.SourceEntity = null!;
            }

            // Reached only after ExceptionHandler has handled a NorrorelException. The assignment
            // never completed, so this returns null.
            return copiedEntity;
        }
    }
}
