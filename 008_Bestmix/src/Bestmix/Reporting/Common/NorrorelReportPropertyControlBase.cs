/*
 * Shows one property value of a referenced object as a report label. In design mode the text comes
 * from the subclass's design-time text. At run time GetVisualValue either reads the field straight
 * from the reference object, or searches the bound value objects for the one whose foreign key
 * equals ReferenceObjectId. The report property name, binding expression and value index are
 * serialized with the layout, and together they decide which field is read and, for indexed
 * bindings, which nested collection is searched.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Drawing;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.DomainMetaModel;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.WpfControls.Controls.Reporting.Helpers;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using DevExpress.Utils.Serializing;
using DevExpress.XtraReports;
using DevExpress.XtraReports.UI;


#pragma warning disable 67
namespace Bestmix.Reporting.Common
{
  /// <summary>
  /// TVal is the class whose report properties name the displayed field, and TRef is the referenced
  /// object's type; a list-object TRef is mapped to its domain class before any comparison.
  /// </summary>
  [DefaultProperty("ValueObjects")]
  [DefaultBindablePropertyAttribute("ValueObjects")]
  public abstract class NorrorelReportPropertyControlBase<TVal, TRef> : XRLabel, IReportPropertyControl, INotifyPropertyChanged
  {
    #region properties

    [Browsable(false)]
    public abstract TRef ReferenceObject { get; }

    [Browsable(false)]
    public abstract string ForeignkeyPropertyName { get; }

    [Browsable(false)]
    public abstract NorrorelImage Image { get; }

    [Browsable(false)]
    public abstract Size DefaultSize { get; }

    [Browsable(false)]
    public abstract string GetDesignTimeText();

    public virtual int LanguageId
    {
      // Read from the report holding this control, so Report must be set before a run-time value
      // is rendered.
      get { return this.Report.GetReportLanguageId(); }
    }

    [Browsable(false)]
    public INorrorelApiClient ApiClient
    {
      get { return NorrorelApplication.CurrentApplication.ApiClient; }
    }

    [Bindable(true)]
    [Browsable(false)]
    public virtual IEnumerable<object> ValueObjects { get; set; }
      
    //Aangemaakt omdat IEnumerable<object> converten naar IEnumerable niet werkte in het design.cs bestand waardoor het classBuilder niet werkte
    IEnumerable IReportPropertyControl.ValueObjects
    {
      get { return ValueObjects; }
    }

    [XtraSerializableProperty]
    public int? ReferenceObjectId { get; set; }

    [XtraSerializableProperty]
    public string ReferenceObjectType
    {
      // Only the type argument's short name, without namespace; it is marked for serialization
      // even though it has no setter.
      get { return typeof (TRef).Name; }
    }

    [XtraSerializableProperty]
    public string ReportPropertyName { get; set; }

    [XtraSerializableProperty]
    public string ReferenceObjectName { get; set; }
    
    [Browsable(false)]
    public string PropertyName
    {
      get
      {

        // Maps ReportPropertyName to a field name through TVal's metadata; an unknown name yields
        // null, which is then passed on as the property to read.
        return NorrorelMetaModel.GetClassInfo(typeof (TVal)).GetReportProperty(ReportPropertyName)?.FieldName;
      }
    }

    [Browsable(false)]
    public string BindingName
    {
      get
      {
        var expression = ExpressionBindings?.FirstOrDefault()?.Expression;
        // Only the first expression binding counts. With an indexed binding a suffix is appended,
        // e.g. expression X, ValueIndex 2 and ReportBindingExpression A.[B] give X[2].[B];
        // otherwise the null suffix adds nothing.
        return expression != null ? expression + GetIndexBindingName() : "<no databinding>";
      }
    }

    [XtraSerializableProperty]
    public int? ValueIndex { get; set; }


    [XtraSerializableProperty]
    public string ReportBindingExpression { get; set; }
    #endregion
    
    #region controlbase members

    [Browsable(false)]
    public override string Text { get { return DesignMode ? GetDesignTimeText() : GetVisualValue(); } }

    protected virtual string GetVisualValue()
    {
      var sampleType = typeof (TRef);

      string text;
      // A list object stands for a domain class, so the metadata's class type is used in the
      // comparisons below.
      if (sampleType.Is<IListObject>())
        sampleType = NorrorelMetaModel.GetClassInfo(sampleType).ClassType;


      // When the reference object is itself of the value class, its own field is read directly.
      if (typeof (TVal) == sampleType)
      {
        text = ValueHelper.GetVisualValue(ReferenceObject?.GetPropertyValue(PropertyName), LanguageId);
      }
      else if (AttributeExtensions.GetPropertiesWithAttribute<ReportPropertyAttribute>(sampleType)?.Any(x => x.Value.Single().ReportPropertyName == ReportPropertyName) == true)
      {
        // Reached when the reference type declares a report property of the same name; Single
        // expects each attributed property to carry exactly one such attribute, otherwise it
        // throws.
        text = ValueHelper.GetVisualValue(ReferenceObject?.GetPropertyValue(PropertyName), LanguageId);
      }
      else if (ValueObjects != null)
      {
        // Narrowed to one item's nested collection when an indexed binding is set, and may come
        // back null.
        var indexedValues = GetIndexedValues(ValueObjects.ToList());
        if (indexedValues != null)
          foreach (var val in indexedValues)
          {
            // The first match wins. Keys are compared as nullable ints, so a key that is not an
            // int reads as null and also matches a null ReferenceObjectId.
            if (val.GetPropertyValue(ForeignkeyPropertyName) as int? == ReferenceObjectId)
            {
              return ValueHelper.GetVisualValue(val.GetPropertyValue(PropertyName), LanguageId);
            }
          }
        // No matching object gives null text rather than the datasource message.
        text = null;
      }
      else
      {
        text = "Datasource not set";
      }
      return text;
    }

    protected IEnumerable<object> GetIndexedValues(List<object> valueObjects)
    {
      // ValueIndex is tested first, so ReportBindingExpression is read only when an index is set
      // and must then be non-null; with no dot in it, the list is returned unchanged.
      if (ValueIndex != null && ReportBindingExpression.IndexOf('.') > -1)
      {
        // An index past the end gives null, so nothing is shown.
        var valueObject = valueObjects.ElementAtOrDefault((int)ValueIndex);
        if (valueObject == null)
          return null;
        // Takes the segment after the last dot and strips brackets, e.g. A.[B] gives B, which is
        // looked up as a report property of the item's runtime class.
        var val = ReportBindingExpression.Substring(ReportBindingExpression.LastIndexOf('.') + 1);
        if (val.IsNotNullOrEmpty())
        {
          var propName = NorrorelMetaModel.GetClassInfo(valueObject.GetType()).GetReportProperty(val.Replace("[", "").Replace("]", ""))?.FieldName;
          // A property value that is not an IEnumerable<object> becomes null.
          return valueObject.GetPropertyValue(propName) as IEnumerable<object>;
        }
        return null;
      }

      return valueObjects;
    }

    private string GetIndexBindingName()
    {
      // Uses the same condition as GetIndexedValues, so the shown binding name matches the
      // collection actually searched.
      if (ValueIndex != null && ReportBindingExpression.IndexOf('.') > -1)
        return "[" + ValueIndex + "]." + ReportBindingExpression.Substring(ReportBindingExpression.LastIndexOf('.') + 1);

      return null;
    }


    #endregion

    #region events

    public event PropertyChangedEventHandler PropertyChanged;

    #endregion
  }
}
