/*
 * Builds the copy wizard's page for editing the target entity's header fields, and exposes that
 * form to the UI. The constructor sets a header label from the copy method and the source's mapped
 * domain type. OnInitialized builds the form, then passes it to CustomizeHeaderFormContext, and
 * only after that publishes it through FormContext. Building the form widens the Code field when
 * metadata allows long codes. It also appends read-only fields for source-type domain keys that
 * the header builder did not supply, and points the form at CopyContext.TargetEntity.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainMetaModel;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Norrorel.Framework.Notifications.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy
{
    public class ChangeEntityFieldsViewModel<TDomain> : CopyWizardFinisherPageViewModelBase<TDomain>
        where TDomain : class, Norrorel.Framework.DomainObjectInterfaces.IDomainObject, new()
    {
        /// <summary>
        /// Stays null until OnInitialized finishes, so bindings see no form before it is complete.
        /// </summary>
        private Norrorel.Framework.Frontend.Classes.Form.INorrorelFormContext _formContext;
        public Norrorel.Framework.Frontend.Classes.Form.INorrorelFormContext FormContext
        {
            get
            {
                return this._formContext;
            }
            set
            {
                // Reassigning the same instance, or one that compares equal, raises no change
                // event.
                if (object.Equals((object?)this._formContext, (object?)value))
                {
                    return;
                }
                this._formContext = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.FormContext)));
            }
        }
        public override Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken DisplayToken
        {
            get
            {
                // The label follows the domain type that the source list object maps to, not
                // TDomain. The source entity must implement IMapsToDomainType for this cast.
                return ((IMapsToDomainType)this.CopyContext.SourceEntity).GetMappedDomainType().TranslateToken;
            }
        }
        public ChangeEntityFieldsViewModel(
          CopyContext<TDomain> copyContext)
          : base(copyContext)
        {
            // CopyToNew gives the "new entity" label and CopyToExisting the "existing entity"
            // label; any other CopyMethod leaves Header null. DisplayToken is already read here,
            // during construction.
            this.Header = copyContext.CopyMethod == CopyMethod.CopyToNew
                ? BestmixToken.UILabel_NewEntity.WithParamsToLower(new object[] { this.DisplayToken })
                : copyContext.CopyMethod == CopyMethod.CopyToExisting
                    ? BestmixToken.UILabel_ExistingEntity.WithParamsToLower(new object[] { this.DisplayToken })
                    : null;
        }

        public override async System.Threading.Tasks.Task OnInitialized()
        {
            await base.OnInitialized();
            // Customization runs on the built context before assignment, so the UI receives the
            // finished form in a single FormContext change.
            Norrorel.Framework.Frontend.Classes.Form.NorrorelFormContext<TDomain> ctx = await this.CreateFormContext();
            await this.CustomizeHeaderFormContext(ctx);
            this.FormContext = (Norrorel.Framework.Frontend.Classes.Form.INorrorelFormContext)ctx;
        }
        public async Task<Norrorel.Framework.Frontend.Classes.Form.NorrorelFormContext<TDomain>> CreateFormContext()
        {
            Norrorel.Framework.Frontend.Classes.Form.NorrorelFormContext<TDomain> formContext = await new HeaderFormContextBuilder().CreateHeaderForm<TDomain>((Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions.IHasEntity<TDomain>)this.CopyContext, (Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions.IHasValidity)this, (Norrorel.Framework.Frontend.ViewModels.Base.ViewModelBase)this);
            // Uses the target entity's class metadata. The null-conditional lets a class with no
            // metadata, or with no Code field, skip the widening.
            MetaModelFieldInfo codeField = NorrorelMetaModel.GetClassInfo((Norrorel.Framework.DomainObjectInterfaces.IDomainObject)this.CopyContext.TargetEntity)?.GetFieldInfo("Code");
            if (codeField != null)
            {
                int? maxLength = codeField.MaxLength;
                // A null MaxLength compares false, so only a known length of 50 or more widens
                // Code to 600. For example, a MaxLength of 40 keeps the builder's width.
                if (maxLength >= 50)
                {
                    formContext.GetField(x => ((IHasCode)x).Code).DisplayWidth = (DisplayWidth)600;
                }
            }
            // Key fields come from the source's mapped domain type, which need not be TDomain.
            MetaModelClassInfo sourceClassInfo = NorrorelMetaModel.GetClassInfo(((IMapsToDomainType)this.CopyContext.SourceEntity).GetMappedDomainType().DomainObjectType);
            List<INorrorelFormField> norrorelFormContext;
            foreach (MetaModelFieldInfo keyField in sourceClassInfo.GetDomainKeyFields())
            {
                // Keys the header builder already placed on the form are skipped, so no key
                // appears twice.
                if (formContext.GetField(keyField.FieldName) == null)
                {
                    // For a foreign key, the field shown is the navigation property named by
                    // ForeignObjectPropInfo, not the raw key. Its token is looked up by name from
                    // the field metadata.
                    if (keyField.IsForeignKey)
                    {
                        MetaModelFieldInfo field = sourceClassInfo.GetFieldInfo(keyField.ForeignObjectPropInfo.Name);
                        norrorelFormContext = formContext.FormFields;
                        NorrorelFormFieldType type = (NorrorelFormFieldType)1;
                        string fieldToken = field.FieldToken;
                        string fieldName = field.FieldName;
                        // Every appended key field is one-way and read-only. Its first callback
                        // runs the UpdateWorkingCopy API function on TargetEntity, and its second
                        // completes immediately.
                        INorrorelFormField norrorelFormField1 = new NorrorelFormField<string>((INorrorelFormContext)formContext, type, NorrorelTranslateToken.GetByName(fieldToken), fieldName, (DisplayWidth)300, true, (Func<string, Task>)(x => ((ICanExecuteApiFunction)this.ApiClient).ExecuteFunction(NorrorelApiFunction.UpdateWorkingCopy, (IDomainObject)this.CopyContext.TargetEntity, (FunctionArgument)null, (IProgressNotificationHandler)null)), (Func<string, Task>)(x => Task.CompletedTask)).WithIsOneWayBinding(true).WithIsReadOnly(true);
                        norrorelFormContext.Add(norrorelFormField1);
                    }
                    else if (keyField.Type == typeof(int))
                    {
                        norrorelFormContext = formContext.FormFields;
                        INorrorelFormField norrorelFormField2 = new NorrorelFormField<double?>((INorrorelFormContext)formContext, (NorrorelFormFieldType)2, keyField.FieldToken, keyField.FieldName, (DisplayWidth)300, true, (Func<double?, Task>)(x => ((ICanExecuteApiFunction)this.ApiClient).ExecuteFunction(NorrorelApiFunction.UpdateWorkingCopy, (IDomainObject)this.CopyContext.TargetEntity, (FunctionArgument)null, (IProgressNotificationHandler)null)), (Func<double?, Task>)(x => Task.CompletedTask)).WithIsOneWayBinding(true).WithIsReadOnly(true);
                        norrorelFormContext.Add(norrorelFormField2);
                    }
                    else
                    {
                        // A key that is not a foreign key, an int or a string throws here, which
                        // aborts CreateFormContext and therefore OnInitialized.
                        if (keyField.Type != typeof(string))
                            throw new NotSupportedException("This type of domain key is not supported during copy (yet)");
                        norrorelFormContext = formContext.FormFields;
                        INorrorelFormField norrorelFormField3 = new NorrorelFormField<string>((INorrorelFormContext)formContext, (NorrorelFormFieldType)1, keyField.FieldToken, keyField.FieldName, (DisplayWidth)300, true, (Func<string, Task>)(x => ((ICanExecuteApiFunction)this.ApiClient).ExecuteFunction(NorrorelApiFunction.UpdateWorkingCopy, (IDomainObject)this.CopyContext.TargetEntity, (FunctionArgument)null, (IProgressNotificationHandler)null)), (Func<string, Task>)(x => Task.CompletedTask)).WithIsOneWayBinding(true).WithIsReadOnly(true);
                        norrorelFormContext.Add(norrorelFormField3);
                    }
                }
            }
            // Because this is a delegate, it reads CopyContext.TargetEntity each time it is
            // invoked, so a replaced target is picked up.
            formContext.DynamicEntity = () => this.CopyContext.TargetEntity;
            return formContext;
        }
        /// <summary>
        /// Hook for derived pages, awaited by OnInitialized after the form is built and before it
        /// is published. The base version does nothing.
        /// </summary>
        public virtual System.Threading.Tasks.Task CustomizeHeaderFormContext(
          Norrorel.Framework.Frontend.Classes.Form.NorrorelFormContext<TDomain> formContext)
        {
            return System.Threading.Tasks.Task.CompletedTask;
        }
    }
}
