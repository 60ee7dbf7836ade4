/*
 * Carries one binding cross-reference: the binding, its target object and property, and a list of
 * display-name/path pairs for the binding source. Only TargetTypeDisplayName raises
 * PropertyChanged. The other properties are plain auto-properties and change silently.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.ComponentModel;

namespace Domain.Core.CrossReferenceManagement
{
    public class BindingReferenceItem : IReferenceItem, INotifyPropertyChanged
    {
        /// <summary>
        /// Created per instance and get-only, so callers fill this list in place.
        /// </summary>
        public IList<(string DisplayName, string Path)> BindingSourceInfo { get; } = new List<(string DisplayName, string Path)>();

        public Guid BindingId { get; set; }

        public Guid TargetId { get; set; }

        public IList<Guid> ParentIds { get; set; }
       
        public string SourcePath { get; set; }

        public string TargetType { get; set; }

        public string TargetTypeDisplayName 
        {
            get => _targetTypeDisplayName;
            set => SetField(ref _targetTypeDisplayName, value);
        }

        public string TargetSubType { get; set; }

        public string TargetPath { get; set; }

        public string TargetPropertyName { get; set; }

        public string BindingObjectType { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // The static object.Equals also treats two nulls as equal, so setting null over null
            // raises no event.
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            // propertyName is filled by CallerMemberName, for example "TargetTypeDisplayName" when
            // called from that setter.
            RaisePropertyChanged(propertyName);
        }

        private string _targetTypeDisplayName;
    }
}
