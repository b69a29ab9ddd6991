/*
 * Wraps a ListProductMaster as a list row with a sequence position and an active flag, and raises
 * its own PropertyChanged events; its text form is the product master's display value.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Norrorel.Framework.BlobInterfaces;
using Bestmix.Domain.ListObjects;
using JetBrains.Annotations;

namespace Bestmix.Frontend.ViewModels.Dtos.Formulas
{
    public class ProductMasterRow : INotifyPropertyChanged, IHasSequence
    {
        private bool isActiveProductProductMaster;
        private int sequence;

        public ListProductMaster ListProductMaster { get; }

        public ProductMasterRow(ListProductMaster listProductMaster, int sequence)
        {
            ListProductMaster = listProductMaster;
            // Goes through the setter, but no handler can be attached yet, so no event is observed
            // during construction.
            Sequence = sequence;
        }

        public bool IsActiveProductProductMaster
        {
            get => isActiveProductProductMaster;
            set
            {
                if (isActiveProductProductMaster == value) return;

                isActiveProductProductMaster = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public int Sequence
        {
            get => sequence;
            set
            {
                if (sequence == value) return;
                
                sequence = value;
                OnPropertyChanged();
            }
        }

        public override string ToString() => ListProductMaster.DisplayValue;

        [NotifyPropertyChangedInvocator]
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
