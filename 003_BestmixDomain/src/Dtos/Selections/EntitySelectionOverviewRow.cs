/*
 * One row linking a selection to an entity, which tracks whether the entity is selected now
 * against whether it was selected originally, so pending changes can be detected. The ids and both
 * flags serialize under short JSON names, while the selection object is not serialized. Setters
 * skip unchanged values and also notify the derived properties that depend on them.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Selections;

public class EntitySelectionOverviewRow : OverwritableObjectWithListObjects{

    private int selectionId;
    [JsonProperty("SID")]
    public int SelectionId{
        get => selectionId;
        set{
            if(selectionId == value){
                return;
            }

            selectionId = value;
            NotifyOfPropertyChange(nameof(SelectionId));
        }
    }

    private int entityId;
    [JsonProperty("EID")]
    public int EntityId{
        get => entityId;
        set{
            if(entityId == value){
                return;
            }

            entityId = value;
            NotifyOfPropertyChange(nameof(EntityId));
        }
    }


    private ListSelection selection;
    [JsonIgnore]
    public ListSelection Selection{
        get => selection;
        set{
            if(Equals(selection, value)){
                return;
            }

            selection = value;
            // IsReadOnly reads from the selection, so replacing the selection must refresh that
            // flag too.
            NotifyOfPropertyChange(nameof(IsReadOnly));
            NotifyOfPropertyChange(nameof(Selection));
        }
    }


    private bool selected;
    [JsonProperty("S")]
    public bool Selected{
        get => selected;
        set{
            if(selected == value){
                return;
            }

            selected = value;
            // HasChanges depends on both flags, so each flag's setter notifies it.
            NotifyOfPropertyChange(nameof(HasChanges));
            NotifyOfPropertyChange(nameof(Selected));
        }
    }

    private bool originallySelected;
    [JsonProperty("OS")]
    public bool OriginallySelected{
        get => originallySelected;
        set{
            if(originallySelected == value){
                return;
            }

            originallySelected = value;
            NotifyOfPropertyChange(nameof(HasChanges));
            NotifyOfPropertyChange(nameof(OriginallySelected));
        }
    }

    [JsonIgnore]
    public bool IsReadOnly => !Selection.HasUpdatePermission;

    [JsonIgnore]
    public bool HasChanges => OriginallySelected != Selected;
}
