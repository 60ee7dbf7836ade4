/*
 * Event payload with an inline-validation flag and store info, both fixed at construction.
 */
using System;
using Domain.Core.Common;

namespace Domain.Core.ValidationSystem
{
    public class ValidationDataChangeEventArgs : EventArgs, IEventPayload
    {
        public bool IsInLineValidation { get; }

        public ValidationDataChangeEventArgs(bool isInlineValidation, StoreInfo storeInfo)
        {
            IsInLineValidation = isInlineValidation;
            StoreInfo = storeInfo;
        }

        public StoreInfo StoreInfo { get; }
    }
}
