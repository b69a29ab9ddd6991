namespace Norrorel.Framework.Frontend.ViewModels.Dtos
{
    /// <summary>
    /// Equality and hashing use Id only, so two states with the same Id but different Selected
    /// count as equal, and a set holds one state per Id.
    /// </summary>
    public readonly struct SelectionState(int id, bool? selected) : IEquatable<SelectionState>
    {
        public int Id { get; } = id;
        public bool? Selected { get; } = selected;

        /// <summary>
        /// The struct is readonly, so changing the selection produces a new value with the same Id.
        /// </summary>
        public SelectionState WithSelected(bool? selected)
        {
            return new SelectionState(Id, selected);
        }
        
        public override int GetHashCode()
        {
            // since we are working within one SelectableViewItems collection, ID is unique.
            // additionally, using ID is faster as we do not have to use the Selected property, because this might be
            // tracked by Caliburn.
            return Id; 
        }
        
        public override bool Equals(object obj)
        {
            if (obj is SelectionState other)
                return Equals(other);
            return false;
        }
        
        public bool Equals(SelectionState other)
        {
            return Id == other.Id;
        }
    }
}
