/*
 * Holds regular expressions and a default string length for the M800 text format; the constructor
 * ignores its arguments and Dispose does nothing, so an instance carries no state.
 */
using System;

namespace JaldeMex.SymbolSharing.M800Format
{
    public class M800File : IDisposable
    {
        public const int DefaultStringLength = 82;

        /// <summary>
        /// In multiline mode, matches each line shaped as key := value, with an optional trailing
        /// comma and carriage return, capturing key and value.
        /// </summary>
        private const string RegexPattern_SectionAttributes = @"(?m)^(?<key>[\w:-]+)\s*:=\s*(?<value>.*?|\b\w+\b)\s*,?\r?(?=\n|$)";
        private const string RegexPattern_SectionPropString = @"^(\((?<prop>[^\(]+)\)\r){0,1}\n(.|\n)*";
        private const string RegexPattern_DataTypeString = @"^(\((?<prop>(.|\n)+)\))?\r?\n(?<member>(.|\n)*)";
        private const string RegexPattern_EndSection = @"^(?<first>[\"":=\(\)\w\s]+)\s(?<end>END_(CONTROLLER|MODULE|DATATYPE|TAG|PROGRAM|ADD_ON_INSTRUCTION_DEFINITION|PARAMETERS|CONNECTION))$";
        private const string EditorRootModulesName = "Modules"; 

        public M800File(Module Owner, string DefaultLanguage)
        {
        }

        public void Dispose()
        {
        }
    }
}
