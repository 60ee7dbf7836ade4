/*
 * Checks a FieldList against a list of new field descriptions. DoResolve returns false when no
 * FieldList is set or the list is empty, and true otherwise.
 */
using System;
using System.Collections.Generic;

namespace JaldeMex.SymbolSharing
{
    class NameDrivenFieldUpdateResolver
    {
        public List<NewFieldInformation> NewFieldConfiguration;

        public NameDrivenFieldUpdateResolver()
        {
            NewFieldConfiguration = new List<NewFieldInformation>();
        }

        public FieldList TheFieldList { get; set; }

        public bool DoResolve()
        {
            // TheFieldList must be set before the call, because the constructor only creates the
            // empty configuration list.
            if (TheFieldList == null || NewFieldConfiguration.Count == 0)
            {
                return false;
            }

            foreach (NewFieldInformation fieldInfo in NewFieldConfiguration)
            {

            }

            return true;
        }
    }


    class NewFieldInformation
    {

    }


    class Resolution
    {
        internal enum Action
        {
            Insert, Update, delete, Move
        }
    }
}
