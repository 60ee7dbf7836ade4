/*
 * Holds the LuaWriter settings: indentation, whether keys may be written as bare names, whether
 * default-valued properties are dropped, whether the "return" prefix and outer braces are left
 * out, and the ordered string converters. The defaults give tab-indented output with a return
 * prefix and bare names where valid.
 */
using System;
using System.Collections.Generic;
using Bellero.Shared.Extensions;
using Domain.Core.Serialization;

namespace Domain.Core.Scripting
{
    public class LuaWriterOptions
    {
        private char _indentChar = '\t';

        public LuaWriterOptions()
        {
        }

        /// <summary>
        /// Copies every setting and appends the source's converters, in order, to this instance's
        /// own list; the converter objects themselves are shared.
        /// </summary>
        public LuaWriterOptions(LuaWriterOptions options)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            Indented = options.Indented;
            IndentChar = options.IndentChar;
            IndentCount = options.IndentCount;
            TreatKeyAsMember = options.TreatKeyAsMember;
            IgnoreDefault = options.IgnoreDefault;
            ExcludeReturn = options.ExcludeReturn;
            Converters.AddRange(options.Converters);
        }

        public bool Indented { get; set; } = true;

        /// <summary>
        /// Only tab or space is accepted; any other character throws ArgumentOutOfRangeException
        /// and the old value is kept.
        /// </summary>
        public char IndentChar
        {
            get => _indentChar;
            set
            {
                switch (value)
                {
                    case '\t':
                    case ' ':
                        _indentChar = value;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(value));
                }
            }
        }

        /// <summary>
        /// Not range-checked: 0 writes line breaks with no indentation.
        /// </summary>
        public int IndentCount { get; set; } = 1;

        public bool TreatKeyAsMember { get; set; } = true;

        /// <summary>
        /// When set, properties equal to their default and marked Inherit are omitted.
        /// </summary>
        public bool IgnoreDefault { get; set; }

        /// <summary>
        /// When set, neither "return" nor the outermost braces are written.
        /// </summary>
        public bool ExcludeReturn { get; set; }

        /// <summary>
        /// Sets the converters to use, in the same order as they are defined.
        /// </summary>
        /// <value>
        /// A list of converters for converting complex type to valid string representation.
        /// </value>
        public IList<ISerializationValueConverter> Converters { get; } = new List<ISerializationValueConverter>();
    }
}
