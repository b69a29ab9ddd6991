/*
 * Pairs a list object of any IListObject type with the users assigned to it, for a bindable row.
 * UsersDisplayValue joins the users into one comma-separated string, showing a translated blocked
 * text for any user without read permission; for example users A and B, where B is unreadable,
 * give "A, " followed by that text.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Frontend.ViewModels.Dtos;

public class ApprovalRoleRow<TListObject> : INotifyPropertyChanged
    where TListObject : IListObject
{
    private TListObject _entity;

    public TListObject Entity
    {
        get => _entity;
        set
        {
            // Equals here compares the stored and new entity, so assigning the current one again
            // raises nothing.
            if (Equals(_entity, value))
            {
                return;
            }

            _entity = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Entity)));
        }
    }

    private List<ListUser> _users = new List<ListUser>();

    public bool IsReadOnly => false;

    public List<ListUser> Users
    {
        get => _users;
        set
        {
            if (Equals(_users, value))
            {
                return;
            }

            _users = value;
            // The derived UsersDisplayValue is announced along with Users so bindings to the
            // joined text refresh; only assigning a different list instance gets here, and
            // changing the current list in place raises nothing.
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(UsersDisplayValue)));
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Users)));
        }
    }

    public string UsersDisplayValue => string.Join(", ", Users.Select(x => x.HasReadPermission ? x.Name : NorrorelTranslateToken.Security_Blocked.TokenTranslatedValue));

    public ApprovalRoleRow(TListObject entity)
    {
        Entity = entity;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
    {
        PropertyChanged?.Invoke(this, eventArgs);
    }
}
