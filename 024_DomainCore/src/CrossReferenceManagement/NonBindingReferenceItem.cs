/*
 * Carries one cross-reference that is not a binding: where the source was found and which target
 * object and property hold it. As with the binding item, only TargetTypeDisplayName notifies
 * listeners. The class is sealed, and every other property is a plain auto-property.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.ComponentModel;

namespace Domain.Core.CrossReferenceManagement
{
    public sealed class NonBindingReferenceItem : IReferenceItem, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Skips the write and the event when the value is unchanged, so assigning the same
            // display name again is silent.
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            RaisePropertyChanged(propertyName);
        }

        public string SourcePath { get; set; }

        public string TargetType { get; set; }

        public string TargetSubType { get; set; }

        public string TargetTypeDisplayName
        {
            get => _targetTypeDisplayName;
            set => SetField(ref _targetTypeDisplayName, value);
        }

        public string TargetPath { get; set; }

        public string TargetPropertyName { get; set; }

        public Guid TargetId { get; set; }

        public IList<Guid> ParentIds { get; set; }

        private string _targetTypeDisplayName;
    }
}
