/*
 * Post-processes a formatted number string in a fixed order. It can blank a zero value, left-pad
 * the integer part, pad FloatAuto values to a digit count, insert group separators, and mask the
 * text with asterisks. TextDecorator keeps the settings given to SetParam, which must run before
 * Decorator because it also derives the separator and its spacing; TextDecoratorHelper does both
 * calls for one-off use. Each step splits the text into sign, integer part and decimal part
 * through removeUnit, then rejoins them.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Bellero.Shared.Extensions;

namespace BRASANO.Core.Internals
{
    internal static class TextDecoratorHelper
    {
        /// <summary>
        /// Creates a fresh decorator for each call, so no settings carry over from one call to the
        /// next.
        /// </summary>
        public static string Decorator(string text, bool displayZero, bool enableZeroSuppress, BRASANO.Core.Contracts.NumericDisplayFormat format, int integerDigits, bool displayTextAsAsterisk, bool digitGrouping)
        {
            var decorator = new TextDecorator();
            decorator.SetParam(displayZero, enableZeroSuppress, format, integerDigits, displayTextAsAsterisk, digitGrouping);
            return decorator.Decorator(text);
        }
    }

    internal class TextDecorator
    {
        /// <summary>
        /// The character '0' means "no separator"; getGroupingSeparator replaces it only when
        /// grouping applies.
        /// </summary>
        private char _separator = '0';
        private int _separatorDistance = 0;
        private bool _enableZeroSuppress = true;
        private bool _displayZero;
        private bool _displayTextAsAsterisk = false;
        private bool _digitGrouping = false;

        private BRASANO.Core.Contracts.NumericDisplayFormat _format;

        private int _integerDigits;

        /// <summary>
        /// デコレートを行います。
        /// </summary>
        /// <param name="text">デコレートしたい文字列</param>
        /// <returns>デコレートされた文字列</returns>
        public string Decorator(string text)
        {
            // Runs first, so a blanked zero becomes empty and skips every later step.
            if (!_displayZero)
            {
                text = HideZero(text);      // ゼロ表示
            }
            if (text.Length > 0)
            {
                // Padding applies only when zero suppression is off and a digit count is set; e.g.
                // "42" with 5 digits becomes "00042".
                if (!_enableZeroSuppress && _integerDigits != 0)
                {
                    text = zeroPadding(text);           // 桁数調整
                }
                if (_format == BRASANO.Core.Contracts.NumericDisplayFormat.NumericDisplayFormat_FloatAuto && _integerDigits != 0)
                {
                    text = adjustDigits(text);          // 桁数調整
                }
                // The separator is a real character only when SetParam enabled grouping for a
                // format other than scientific.
                if (_separator != '0')
                {
                    text = digitGrouping(text);         // 桁区切り
                }
            }
            if (text.Length > 0 && _displayTextAsAsterisk)
            {
                text = displayTextAsAsterisk(text);     // アスタリスク表示
            }
            return text;
        }

        /// <summary>
        /// デコレートのためのパラメータを設定します。
        /// </summary>
        /// <param name="displayZero">(true:ゼロ表示する) : (false:ゼロ表示しない)</param>
        /// <param name="enableZeroSuppress">(true:ゼロ付加しない) : (false:ゼロ付加する)</param>
        /// <param name="format">整数表示様式</param>
        /// <param name="integerDigits">整数部桁数</param>
        /// <param name="displayTextAsAsterisk">(true:アスタリスク表示する) : (false:アスタリスク表示しない)</param>
        /// <param name="digitGrouping">(true:桁区切りする) : (false:桁区切りしない)</param>
        public void SetParam(bool displayZero, bool enableZeroSuppress, BRASANO.Core.Contracts.NumericDisplayFormat format, int integerDigits, bool displayTextAsAsterisk, bool digitGrouping)
        {
            _displayZero = displayZero;
            _enableZeroSuppress = enableZeroSuppress;
            _format = format;
            _integerDigits = integerDigits;
            _displayTextAsAsterisk = displayTextAsAsterisk;
            _digitGrouping = digitGrouping;
            // Must run after the fields above are assigned, since it reads _digitGrouping and
            // _format.
            getGroupingSeparator();
        }

        /// <summary>
        /// floatAuto時の整数部桁数超過時の回避処理を行います。
        ///こちらで制御するされるのはfloatAuto時の整数部桁数のみ、他はプログラマ、
        ///ユーザーの責任で決められた桁数内に収まる数値になっているものとし、
        ///設定された桁数以上は、端折ります。
        /// </summary>
        /// <param name="text">destしたい文字列</param>
        /// <returns>destされた文字列</returns>
        private string adjustDigits(string text)
        {
            // For FloatAuto, integerDigits acts as a total digit count. Missing digits are added
            // as a ".0" decimal part, then as zeros appended to the decimal part. Example: "12"
            // with 5 gives "12.000"... as built here, dest becomes "12.0" and dec becomes "00".
            string dest, sign, dec; ;
            removeUnit(text, out dest, out sign, out dec);
            // Counts the integer digits plus dec, which includes the '.'; e.g. "12.5" with 6
            // counts 4 and becomes "12.500".
            int digits = dest.Length + dec.Length;
            if (_integerDigits > digits)
            {
                if (dec.Length == 0)
                {
                    dest += ".0";
                    digits++;
                }
                if (_integerDigits > digits)
                {
                    string fill = string.Concat(Enumerable.Repeat("0", _integerDigits - digits));
                    dec += fill;
                }
            }
            return sign + dest + dec;
        }

        /// <summary>
        /// 整数部に桁区切りを挿入します。
        /// </summary>
        /// <param name="text">区切りたい文字列</param>
        /// <returns>区切られた文字列</returns>
        private string digitGrouping(string text)
        {
            string dest, sign, dec;
            removeUnit(text, out dest, out sign, out dec);
            var digits = dest;
            dest = "";
            int rest = digits.Length;
            // Cuts groups from the right; e.g. "1234567" with ',' every 3 gives "1,234,567", and
            // "ABCDEF" with ' ' every 4 gives "AB CDEF".
            while (rest > _separatorDistance)
            {
                dest = _separator.ToString() + digits.Substring(rest - _separatorDistance, _separatorDistance) + dest;
                rest -= _separatorDistance;
            }
            dest = digits.Substring(0, rest) + dest;
            return sign + dest + dec;
        }

        private string displayTextAsAsterisk(string text)
        {
            string dest;
            // In scientific format the 'E' and the one character after it are kept, and both sides
            // are masked; e.g. "1.5E+03" becomes "*.*E+**".
            if (_format == BRASANO.Core.Contracts.NumericDisplayFormat.NumericDisplayFormat_FloatScientific)
            {
                var index = text.ToUpperInvariant().IndexOf('E');
                if (index != -1)
                {
                    dest = toAster(text.Substring(0, index)) + text.Substring(index, 2) + toAster(text.Substring(index + 2));
                }
                else
                {
                    dest = toAster(text);
                }
            }
            else
            {
                dest = toAster(text);
            }
            return dest;
        }

        private void getGroupingSeparator()
        {
            // Formats other than binary, hex and octal use ',' every 3 digits; binary and hex use
            // a space every 4, and octal a space every 3. With grouping off or scientific format
            // there is no separator.
            if (_digitGrouping && _format != BRASANO.Core.Contracts.NumericDisplayFormat.NumericDisplayFormat_FloatScientific)
            {
                _separator = ',';
                _separatorDistance = 3;
                if (_format == BRASANO.Core.Contracts.NumericDisplayFormat.NumericDisplayFormat_Binary || _format == BRASANO.Core.Contracts.NumericDisplayFormat.NumericDisplayFormat_Hex)
                {
                    _separator = ' ';
                    _separatorDistance = 4;
                }
                else if (_format == BRASANO.Core.Contracts.NumericDisplayFormat.NumericDisplayFormat_Octal)
                {
                    _separator = ' ';
                }
            }
            else
            {
                _separator = '0';
                _separatorDistance = 0;
            }
        }

        private string HideZero(string text)
        {
            string dest, dec, sign;
            removeUnit(text, out dest, out sign, out dec);
            // The characters of dec after the '.' must all be zero. The check is meant
            // for text such as "0" or "-0".
            dec = (dec.Length > 1) ? dec.Substring(1) : "0";
            // A missing decimal part or a lone "." is turned into "0", so only the integer part
            // decides; with ".00" the check sees "00".
            if (dest.TryParseToInt32OrDefault(0) == 0 && dec.All(c => c == '0'))
            {
                text = "";
            }
            return text;
        }

        /// <summary>
        /// textからsigned,digit部を除いた数値部だけを取り出します。
        /// </summary>
        /// <param name="text">destされたい文字列</param>
        /// <param name="newText">destされた文字列→整数部分</param>
        /// <param name="sign">符号</param>
        /// <param name="dec">destされた文字列→少数部分</param>
        private void removeUnit(string text, out string newText, out string sign, out string dec)
        {
            // Splits "-12.50" into sign "-", integer "12" and dec ".50". Since dec keeps the '.',
            // sign + newText + dec rebuilds the input. The Substring(0, 1) check needs at least
            // one character.
            sign = "";
            dec = "";
            newText = text;
            if (text.Substring(0, 1) == "-")
            {
                sign = "-";
                newText = text.Substring(1);
            }
            var floatIndex = newText.IndexOf('.');
            if (floatIndex >= 0)
            {
                dec = newText.Substring(floatIndex);
                newText = newText.Substring(0, floatIndex);
            }
        }

        private string toAster(string text)
        {
            var result = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                char chr = text[i];
                // Only '.' and the active separator survive; every other character, including a
                // leading '-', becomes '*'.
                if (chr == '.' || (_separator != '0' && chr == _separator))
                {
                    result.Append(chr);
                }
                else
                {
                    result.Append('*');
                }
            }
            return result.ToString();
        }

        private string zeroPadding(string text)
        {
            string dest, dec, sign;
            removeUnit(text, out dest, out sign, out dec);
            // Only the integer part is padded, and a part that already has enough digits is left
            // as it is.
            if (_integerDigits > dest.Length)
            {
                var zeroPadding = string.Concat(Enumerable.Repeat("0", _integerDigits - dest.Length));
                dest = zeroPadding + dest;
            }
            return sign + dest + dec;
        }
    }
}
