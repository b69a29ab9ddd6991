/*
 * Builds overview, edit, view-mode and dialog-wrapper view models for the frontend.
 * RegisterForAssemblies scans the given assemblies for subclasses of OverviewViewModel<> and
 * EditViewModelBase<>, tags each with a "type" metadata entry holding its base type's first
 * generic argument, and registers the assemblies' Autofac modules. After Container is assigned
 * from the built builder, the Create methods resolve every registration lazily, pick the one whose
 * metadata equals the requested type and hand it the tab manager. Overview lookups fall back to a
 * generic common type, while edit lookups throw; dialog wrappers are created directly without the
 * container.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.ViewModelFunctions;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Classes.WizardEx;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.Frontend.ViewModels.Wrappers;
using Norrorel.Framework.ListObjects;
using Autofac;
using Autofac.Features.Metadata;
using System.Reflection;

namespace Norrorel.Framework.Frontend.ViewModels
{
    public class ViewModelFactory : IViewModelFactory
    {
        /// <summary>
        /// Open generic type closed over the list object type when no registered overview matches;
        /// null until RegisterForAssemblies runs.
        /// </summary>
        private Type _commonOverviewmodelType;

        /// <summary>
        /// Must hold the container built from the builder passed to RegisterForAssemblies before
        /// any Create method is called, since those methods resolve from it.
        /// </summary>
        public IContainer Container { get; set; }

        public void RegisterForAssemblies(ContainerBuilder builder, Type commonOverviewmodelType, params Assembly[] assemblycontainingViewModels)
        {
            _commonOverviewmodelType = commonOverviewmodelType;

            // Only types whose direct base type is generic qualify, e.g. a class deriving from
            // OverviewViewModel<Order> is tagged with typeof(Order); one deriving through a
            // non-generic intermediate class is skipped.
            builder.RegisterAssemblyTypes(assemblycontainingViewModels)
                .Where(t => t.IsAssignableToGenericType(typeof(OverviewViewModel<>)) &&
                            t.BaseType.GetGenericArguments().Any())
                .As<IOverviewViewModel>()
                .WithMetadata("type", t => t.BaseType?.GetGenericArguments()[0]);

            builder.RegisterAssemblyTypes(assemblycontainingViewModels)
                .Where(t => t.IsAssignableToGenericType(typeof(EditViewModelBase<>)) &&
                            t.BaseType.GetGenericArguments().Any())
                .As<IEditViewModel>()
                .WithMetadata("type", t => t.BaseType?.GetGenericArguments()[0]);

            // Also registers any Autofac modules declared in the same assemblies.
            builder.RegisterAssemblyModules(assemblycontainingViewModels);
        }

        public IOverviewViewModel CreateOverviewViewModel<T>(ITabManager tabmanager) where T : class, IListObject
        {
            return CreateOverviewViewModel(typeof(T), tabmanager);
        }

        public IEditViewModel CreateEditViewModel<T>(ITabManager tabmanager) where T : class, IDomainObject
        {
            return CreateEditViewModel(typeof(T), tabmanager);
        }

        public IOverviewViewModel CreateOverviewViewModel(Type listobjecttype,ITabManager tabmanager)
        {
            // Lazy wrappers mean only the matching view model gets constructed; SingleOrDefault
            // throws if two registrations carry the same type metadata.
            var ov = Container.Resolve<IEnumerable<Meta<Lazy<IOverviewViewModel>>>>().SingleOrDefault(p => p.Metadata["type"] as Type == listobjecttype)?.Value?.Value;
            // Fallback closes the common generic type over the requested type, e.g. X<> with Order
            // gives X<Order>, built via its parameterless constructor; the casts below need it to
            // derive from ViewModelBase and implement ISetOverviewModelDependencies.
            if(ov == null) ov = (IOverviewViewModel?)Activator.CreateInstance(_commonOverviewmodelType.MakeGenericType(listobjecttype));

            ((ViewModelBase)ov).TabManager = tabmanager;

            // The overview factory is injected after construction, so registered and fallback view
            // models both receive it.
            var p = Container.Resolve<IOverviewFactory>();
            ((ISetOverviewModelDependencies)ov).SetOverviewFactory(p);

            return ov;
        }

        public IEditViewModel CreateEditViewModel(Type domainobjecttype, ITabManager tabmanager)
        {
            var ev = Container.Resolve<IEnumerable<Meta<Lazy<IEditViewModel>>>>().SingleOrDefault(p => p.Metadata["type"] as Type == domainobjecttype)?.Value?.Value;
            // Unlike overviews, there is no generic fallback for edit view models.
            if (ev == null) throw new NorrorelException(NorrorelExceptionCode.ToRefactor,$"Cannot find EditViewModel for type '{domainobjecttype.Name}'");

            ((ViewModelBase)ev).TabManager = tabmanager;

            return ev;
        }

        public INorrorelViewModel CreateDeleteConfirmationDialogViewModel(NorrorelDomainType domainType, ITabManager tabmanager, IEnumerable<IListObject> entitiestoDelete)
        {
            return new DeleteConfirmationViewModel(domainType, tabmanager,entitiestoDelete);
        }

        public IDialog CreateDialogWrapperViewModel(IDialogWrappable vm)
        {
            // IsResizable is copied from the wrapped view model once, at creation.
            return new ClassicDialogWrapperViewModel(vm){IsResizable = vm.IsResizable };
        }

        public IDialog CreateModernDialogWrapperViewModel(IDialogWrappable vm)
        {
            return new ModernDialogWrapperViewModel(vm);
        }

        public IDialog CreateWizardWrapperViewModel(IWizardContext wizard)
        {
            return new WizardDialogWrapperViewModel(wizard);
        }

        public IDialog CreateWizardExWrapperViewModel(IWizardExContext wizard)
        {
            return new WizardExDialogWrapperViewModel(wizard);
        }

        public IEditViewModel CreateViewModeViewModel(Type domainobjecttype, ITabManager tabmanager)
        {
            var evvm = CreateEditViewModel(domainobjecttype, tabmanager);
            // Set after CreateEditViewModel has assigned the tab manager, so the same edit view
            // model is reused in read-only mode.
            evvm.IsViewMode = true;
            return evvm;
        }

        public IEditViewModel CreateViewModeViewModel<T>(ITabManager tabmanager) where T : class, IDomainObject
        {
            return CreateViewModeViewModel(typeof(T), tabmanager);
        }
    }
}
