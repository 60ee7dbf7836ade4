/*
 * Splits a name into its text and a trailing run of digits, then produces the following numbered
 * names. For example, "Copy12" gives "Copy13" and then "Copy14", and "Item" gives "Item1".
 */
using System;
using System.Linq;
using System.Text;

namespace Bellero.Core.Duplicate
{
    public class NameParser
    {
        private int _currentIndex;

        public NameParser(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                // With a null or empty name, TextPart stays null and the first generated name is
                // "0".
                _currentIndex = -1;
                return;
            }

            var nr = new StringBuilder();
            var index = name.Length;
            foreach (var chr in name.Reverse())
            {
                if (!char.IsDigit(chr))
                {
                   break;
                }
                nr.Insert(0, chr);
                index--;
            }

            TextPart = name.Substring(0, index);
            if (index < name.Length)
            {
                // Leading zeros are lost, so "File007" continues as "File8". A digit run too large
                // for an int throws OverflowException.
                _currentIndex = Convert.ToInt32(nr.ToString());
            }
        }

        public string TextPart { get; }

        public string GetNextName()
        {
            return string.Format("{0}{1}", TextPart, ++_currentIndex);
        }
    }
}
