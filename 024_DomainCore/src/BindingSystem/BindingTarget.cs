/*
 * Target end of a binding, whose object id is required, unlike the optional id of a source.
 */
using Domain.Core.Common;
using System;

namespace Domain.Core.BindingSystem
{
    public class BindingTarget : BindingParticipant
    {
        private Guid _objectId;
        public Guid ObjectId
        {
            get => _objectId;
            set => SetProperty(ref _objectId, value);
        }
    }
}
