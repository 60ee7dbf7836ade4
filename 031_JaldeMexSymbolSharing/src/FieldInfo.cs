/*
 * Holds one field's name, type name, order, multi-language description, access mode and
 * new/existing state; the constructor starts each field as NewField with ReadWrite access and an
 * empty description, leaving FieldOrder at zero.
 */
using System;

namespace JaldeMex.SymbolSharing
{

    public class FieldInfo
    {
        public enum FieldStateType
        {
            NewField = 0x00,
            ExsistingField = 0x01,
        }

        public FieldInfo(string Name, string Type)
        {
            FieldName = Name;
            FieldTypeName = Type;
            FieldDesciption = new MultiLanguageString();
            FieldState = FieldStateType.NewField;
            FieldAccessMode = AccessMode.ReadWrite;
        }
        public string FieldName;
        public string FieldTypeName;
        public FieldStateType FieldState;
        [CLSCompliant(false)]
        public uint FieldOrder;
        public MultiLanguageString FieldDesciption;
        public AccessMode FieldAccessMode;
    }
}
