/*
 * Base object that copies itself property by property from another instance of exactly the same
 * type. It can also tell whether such a copy would change anything, and it raises PropertyChanged
 * events that can be switched off. Copying and comparison both walk the public instance properties
 * by reflection and skip those marked JsonIgnore. Nested IOverwritable values are handled
 * recursively. Static helpers build domain and security keys by joining field values behind a
 * prefix.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;
using System.Reflection;
using System.Runtime.CompilerServices;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Scripting.Interfaces;
using Newtonsoft.Json;

namespace Norrorel.Framework.Core;

/// <summary>
/// A Simple class that can overwrite itself from another object of the same type and notify of its changes.
/// </summary>
public abstract class OverwritableObject : IOverwritable, INotifyPropertyChanged
{
    /// <summary>
    /// Joins the fields with DOMAINKEYSEPARATOR behind DOMAINKEYPREFIX; the one-field and two-field
    /// cases produce the same text the loop would. Example: fields "A" and 5 give prefix + "A" +
    /// separator + "5". A null field contributes an empty string.
    /// </summary>
    public static string CreateDomainKey(params object[] domainKeyFields)
    {
        switch (domainKeyFields.Length)
        {
            case 0:
                throw new ArgumentException("Should always have at least 1 domainKey field");
            case 1:
                return $"{Constants.DOMAINKEYPREFIX}{domainKeyFields[0]}";
            case 2:
                return $"{Constants.DOMAINKEYPREFIX}{domainKeyFields[0]}{Constants.DOMAINKEYSEPARATOR}{domainKeyFields[1]}";
            default:
            {
                var domainKey = $"{Constants.DOMAINKEYPREFIX}{domainKeyFields[0]}";
                for (int i = 1; i < domainKeyFields.Length; i++)
                {
                    domainKey += $"{Constants.DOMAINKEYSEPARATOR}{domainKeyFields[i]}";
                }
                return domainKey;
            }
        }
    }

    public static string CreateSecurityKey(params object[] securityKeyFields)
    {
        switch (securityKeyFields.Length)
        {
            case 0:
                // Unlike domain keys, zero fields is allowed here and yields the SECURITYKEYNONE
                // constant.
                return Constants.SECURITYKEYNONE;
            case 1:
                return $"{Constants.SECURITYKEYPREFIX}{securityKeyFields[0]}";
            case 2:
                return $"{Constants.SECURITYKEYPREFIX}{securityKeyFields[0]}{Constants.SECURITYKEYSEPARATOR}{securityKeyFields[1]}";
            default:
            {
                var securityKey = $"{Constants.SECURITYKEYPREFIX}{securityKeyFields[0]}";
                for (int i = 1; i < securityKeyFields.Length; i++)
                {
                    securityKey += $"{Constants.SECURITYKEYSEPARATOR}{securityKeyFields[i]}";
                }

                return securityKey;
            }
        }
    }
    
        
    /// <summary>
    /// Shared counter that gives each new instance the next DebugObjectId, starting at 0.
    /// </summary>
    private static int _idGen = 0;
    private bool _disableNotificationFlag;

    protected internal OverwritableObject()
    {
        DebugObjectId = _idGen++;
    }

    [Browsable(false)]
    [JsonIgnore]
    public int DebugObjectId { get; }

    public bool NeedsOverwriting(object newObject)
    {
        // The exact runtime types must match, so an instance of a derived type is rejected like
        // any other type.
        if (newObject.GetType() != GetType())
        {
            throw new NorrorelException(NorrorelExceptionCode.ToRefactor, "Can only Overwrite with same object type !");
        }
        return NeedsOverwriting((IOverwritable) newObject);            
    }


    public object OverwriteTo(object newObject, bool protectFields)
    {
        if (newObject.GetType() != GetType())
        {
            throw new NorrorelException(NorrorelExceptionCode.ToRefactor, "Can only Overwrite with same object type !");
        }
        // The copy runs in reverse: newObject is overwritten from this one, and newObject is
        // returned.
        return ((IOverwritable)newObject).OverwriteFrom(this, protectFields);
    }

    public virtual void OnOverwritten()
    {
        //optioneel implementeren
    }

    public object OverwriteFrom(object other, bool protectFields = false)
    {
        var otherType = other.GetType();
        if (otherType != GetType())
        {
            throw new NorrorelException(NorrorelExceptionCode.ToRefactor, "Can only Overwrite with same object type !");
        }

        // Skipping JsonIgnore properties also leaves out computed read-only ones, such as
        // DomainKey, that SetValue could not write.
        var ignoredFields = otherType.GetPropertiesWithAttribute<JsonIgnoreAttribute>();

        foreach (var property in otherType.GetProperties(BindingFlags.Public | BindingFlags.Instance ))
        {
            if (ignoredFields.ContainsKey(property.Name))
            {
                //JSONIGNORE skip
            }
            else
            {
                var myValue = property.GetValue(this);
                var otherValue = property.GetValue(other);
                var myValueAsOverWritable = myValue as IOverwritable;
                // A nested IOverwritable is updated in place, so its identity and any handlers
                // attached to it survive. When this side is null, the other object's instance is
                // assigned and both objects then share it. When the other side is null, the
                // property becomes null.
                if (myValueAsOverWritable != null && otherValue != null)
                {
                    myValueAsOverWritable.OverwriteFrom((IOverwritable)otherValue,protectFields);
                }
                else
                {
                    if (protectFields)
                    {
                        // When protectFields is set, a ProtectedField property must already hold
                        // an equal value; any difference throws instead of being copied.
                        var protectedFields= otherType.GetPropertiesWithAttribute<ProtectedFieldAttribute>();
                        if (protectedFields.ContainsKey(property.Name) && !Equals(myValue, otherValue))
                        {
                            throw new NorrorelException(NorrorelExceptionCode.ToRefactor,
                                $"The protectedfield '{property.Name}' should not have changed at this point ! Attempted change: old value='{myValue}', new value='{otherValue}'");
                        }                        
                    }
                    try
                    {
                        property.SetValue(this, otherValue);
                    }
                    catch 
                    {
                        // Any failure from SetValue, such as a property without a setter, is
                        // rethrown as a WorkingCopy exception that names the property.
                        throw new NorrorelException(NorrorelExceptionCode.WorkingCopy,"Could not set property '" + property.Name + "' during diffpatch ! (hint: does it have a setter ?) ");
                    }
                }
            }
        }

        // Runs after all properties are copied, giving subclasses one hook per overwrite.
        OnOverwritten();
        return this;
    }        

    public bool NeedsOverwriting(IOverwritable newObject)
    {
        if (newObject == null)
        {
            return true;
        }
        var ignoredFields = GetType().GetPropertiesWithAttribute<JsonIgnoreAttribute>();
        // Returns true at the first differing property, so true means at least one non-ignored
        // property differs.
        foreach (var property in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance ))
        {
            if (ignoredFields.ContainsKey(property.Name))
            {
                //JSONIGNORE skip
            }
            else
            {
                var myValue = property.GetValue(this);
                var otherValue = property.GetValue(newObject);
                var myValueAsOverWritable = myValue as IOverwritable;
                // When otherValue is null the nested object counts as changed, and the nested
                // call is not made.
                if (myValueAsOverWritable != null)
                {
                    if (otherValue == null || myValueAsOverWritable.NeedsOverwriting(otherValue))
                    {
                        return true;
                    }
                    
                }
                else
                {
                    // Uses object.Equals, so reference types without their own equality count as
                    // different whenever the instances differ.
                    if (!Equals(myValue, otherValue))
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    public void DisableNotifications()
    {
        // This is a single flag, not a counter: one EnableNotifications call turns events back on
        // however many times they were disabled.
        _disableNotificationFlag = true;
    }    
    public void EnableNotifications()
    {
        _disableNotificationFlag = false;
    }

    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// When called from a property setter without an argument, CallerMemberName fills in the
    /// property name.
    /// </summary>
    public virtual void NotifyOfPropertyChange([CallerMemberName] string propertyName = null)
    {
        if (!_disableNotificationFlag)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public static string GetPropertyName<T>(System.Linq.Expressions.Expression<Func<T, object>> property) => property.PropertyPath();

    /// <summary>
    /// Takes the member name from a lambda such as () =&gt; Code. A body that is not a member
    /// access makes the cast throw InvalidCastException.
    /// </summary>
    public void NotifyOfPropertyChange<TProperty>(System.Linq.Expressions.Expression<Func<TProperty>> property) =>
        NotifyOfPropertyChange(((System.Linq.Expressions.MemberExpression)property.Body).Member.Name);

}
