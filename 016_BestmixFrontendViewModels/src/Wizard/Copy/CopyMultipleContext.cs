/*
 * Holds the shared state of a multi-entity copy: the source list objects, the target domain
 * objects keyed by integer id, the copy argument and method, and a customer read-only flag. Only
 * TargetEntities and CustomerIsReadOnly are settable, and each raises PropertyChanged when its
 * value actually changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy
{
  public class CopyMultipleContext<TDomainObject> : INotifyPropertyChanged where TDomainObject : class, IDomainObject
  {
    private Dictionary<int, TDomainObject> _targetEntities;

    private bool _customerIsReadOnly;

    public IEnumerable<IListObject> SourceEntities { get; }

    public Dictionary<int, TDomainObject> TargetEntities
    {
      get
      {
        return this._targetEntities;
      }
      set
      {
        // Setting the same dictionary again, or an equal value, raises no notification.
        if (object.Equals(_targetEntities, value))
        {
          return;
        }
        this._targetEntities = value;
        this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(TargetEntities)));
      }
    }

    public ICopyArgument CopyArgument { get; }

    public CopyMethod CopyMethod { get; }

    public bool CustomerIsReadOnly
    {
      get
      {
        return this._customerIsReadOnly;
      }
      set
      {
        if (_customerIsReadOnly == value)
        {
          return;
        }
        this._customerIsReadOnly = value;
        this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(CustomerIsReadOnly)));
      }
    }

    public CopyMultipleContext(IEnumerable<IListObject> sourceEntities, Dictionary<int, TDomainObject> copiedEntitiesWithSourceIdDict, ICopyArgument copyArgument = null, CopyMethod copyMethod = CopyMethod.CopyToNew, bool canChangeCustomer = false)
    {
      this.SourceEntities = sourceEntities;
      // Assigning through the setters here raises PropertyChanged, but no handler can be attached
      // yet inside the constructor.
      this.TargetEntities = copiedEntitiesWithSourceIdDict;
      this.CopyArgument = copyArgument;
      this.CopyMethod = copyMethod;
      this.CustomerIsReadOnly = canChangeCustomer;
    }

    /// <summary>
    /// The backing field of the event is excluded from serialization, so subscribed handlers are
    /// not serialized with the context.
    /// </summary>
    [field: NonSerialized]
    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
    {
      // With no subscribers the event is null and the call is skipped.
      this.PropertyChanged?.Invoke(this, eventArgs);
    }
  }
}
