/*
 * Declares a property attribute carrying a type-info string and an interface exposing it;
 * ParticipantProjectId and ProjectItemId set both to one literal.
 */
using System;

namespace MELSALIO.Swf
{

    [AttributeUsage(AttributeTargets.Property)]
    public class TypeInfoAttribute : Attribute
    {
        public TypeInfoAttribute(string value)
        {
            Value = value;
        }

        public string Name { get; set; }
        public string Value { get; }
    }


    public interface IHasTypeInfo
    {
        string TypeInfo { get; }
    }
}
