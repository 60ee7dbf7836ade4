/*
 * Describes one select or search column: a required property name, plus an optional SQL function
 * with extra argument properties and an output alias.
 */
namespace Domain.Core.Internals
{
    using System;
    using System.Collections.Generic;

    internal class QuerySelectParameter
    {
        public QuerySelectParameter(string property)
        {
            Property = property ?? throw new ArgumentNullException(nameof(property));
        }

        public string Property { get; }
        public string Function { get; set; }
        public IList<string> FunctionParameterProperties { get; set; }
        public string Alias { get; set; }
    }
}
