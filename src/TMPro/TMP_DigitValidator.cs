/*
 * A text input validator that appends a character and advances the caret only when it is an ASCII
 * digit.
 */
using System;
using UnityEngine;

namespace TMPro
{
    /// <summary>
    /// Numeric input validator - accepts digits 0 through 9.
    /// </summary>
    [Serializable]
    public class TMP_DigitValidator : TMP_InputValidator
    {
        public override char Validate(ref string text, ref int pos, char ch)
        {
            if (ch >= '0' && ch <= '9')
            {
                text += ch;
                pos += 1;
                return ch;
            }

            // Returning the null character rejects the input and leaves text and pos unchanged.
            return '\0';
        }
    }
}
