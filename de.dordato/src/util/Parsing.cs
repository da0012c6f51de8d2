using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace de.dordato.util
{
    /// <summary>
    /// The text rules the data files and attribute strings rest on.
    /// <list type="bullet">
    /// <item>Token lists: values separated by one character, e.g. <c>a;b;c</c>. A value may be
    /// quoted (<c>"v0";"v1";</c>); inside quotes the separator is plain text, and <c>\"</c> and
    /// <c>\\</c> stand for a quote and a backslash (any other backslash stays as it is). Quotes may
    /// also cover only a part of a value (<c>Cmd("a;b")</c> gives <c>Cmd(a;b)</c>). Whitespace
    /// outside quotes at the start and end of a value is dropped. One separator at the very end
    /// closes the last value and adds no empty one: <c>a;b;</c> and <c>a;b</c> are the same, while
    /// <c>a;;</c> is <c>a</c> and an empty value. An empty text is one empty value.</item>
    /// <item>Properties: <c>key=value;</c> entries (<c>Label="Index";DefVal=0;</c>); the value
    /// follows the token rules, the key ends at the first '='.</item>
    /// <item>Functions: <c>Name(arg,"quoted, arg"),Other()</c>; arguments follow the token rules
    /// with ',' as separator, and parentheses inside an unquoted argument must be balanced.</item>
    /// </list>
    /// </summary>
    public class Parsing
    {
        private const char chQuote = '"';
        private const char chEscape = '\\';

        #region Quoting

        /// <summary>
        /// Puts s in quotes, escaping quotes and backslashes with a backslash, so that the token,
        /// property and function rules read it back unchanged.
        /// </summary>
        public static string getQuotedString(string s)
        {
            StringBuilder sb = new StringBuilder(s.Length + 2);
            sb.Append(chQuote);
            foreach (char c in s)
            {
                if (c == chQuote || c == chEscape)
                {
                    sb.Append(chEscape);
                }
                sb.Append(c);
            }
            sb.Append(chQuote);
            return sb.ToString();
        }

        /// <summary>
        /// Reads one value from position nPos up to the next separator that is outside quotes (and,
        /// for function arguments, outside parentheses; there a ')' ends the value as well). nPos
        /// is left on that separator or at the end of s. bQuoted tells whether the value held a
        /// quoted part, so that an empty but quoted value can be told from a missing one.
        /// </summary>
        private static string ReadValue(string s, ref int nPos, char chSeparator, bool bFunctionArgument, out bool bQuoted)
        {
            StringBuilder sb = new StringBuilder();
            // The kept part of sb: from the first character that is quoted or not whitespace, to
            // the last one; whitespace outside quotes at both ends is dropped.
            int nFirst = -1;
            int nEnd = -1;
            int nDepth = 0;
            bQuoted = false;

            while (nPos < s.Length)
            {
                char c = s[nPos];
                if (c == chQuote)
                {
                    bQuoted = true;
                    if (nFirst < 0)
                    {
                        nFirst = sb.Length;
                    }
                    nPos++;
                    // An unterminated quote runs to the end of the text.
                    while (nPos < s.Length && s[nPos] != chQuote)
                    {
                        char cq = s[nPos];
                        if (cq == chEscape && nPos + 1 < s.Length && (s[nPos + 1] == chQuote || s[nPos + 1] == chEscape))
                        {
                            nPos++;
                            cq = s[nPos];
                        }
                        sb.Append(cq);
                        nPos++;
                    }
                    nEnd = sb.Length;
                    if (nPos < s.Length)
                    {
                        // the closing quote
                        nPos++;
                    }
                    continue;
                }
                if (nDepth == 0 && (c == chSeparator || (bFunctionArgument && c == ')')))
                {
                    break;
                }
                if (bFunctionArgument)
                {
                    if (c == '(')
                    {
                        nDepth++;
                    }
                    else if (c == ')')
                    {
                        nDepth--;
                    }
                }
                if (!Char.IsWhiteSpace(c))
                {
                    if (nFirst < 0)
                    {
                        nFirst = sb.Length;
                    }
                    nEnd = sb.Length + 1;
                }
                sb.Append(c);
                nPos++;
            }

            if (nFirst < 0)
            {
                return "";
            }
            return sb.ToString(nFirst, nEnd - nFirst);
        }

        #endregion

        #region Token lists

        /// <summary>
        /// Splits a token list at chSeparator (see the class remarks). Never returns an empty
        /// array: "" and null give one empty value.
        /// </summary>
        public static string[] getStringsFromTokenString(string sTokenString, char chSeparator)
        {
            List<string> lTokens = new List<string>();
            string s = sTokenString == null ? "" : sTokenString;
            int nPos = 0;
            while (true)
            {
                bool bQuoted;
                string sToken = ReadValue(s, ref nPos, chSeparator, false, out bQuoted);
                if (nPos >= s.Length)
                {
                    // A separator at the very end adds no empty value.
                    if (!(sToken.Length == 0 && !bQuoted && lTokens.Count > 0))
                    {
                        lTokens.Add(sToken);
                    }
                    break;
                }
                lTokens.Add(sToken);
                // skip the separator
                nPos++;
            }
            return lTokens.ToArray();
        }

        /// <summary>
        /// Value nIndex of a ';' separated token list, or "" when there is no such value.
        /// </summary>
        public static string getValFromTokenString(string sTokenString, int nIndex)
        {
            string[] saTokens = getStringsFromTokenString(sTokenString, ';');
            if (nIndex < 0 || nIndex >= saTokens.Length)
            {
                return "";
            }
            return saTokens[nIndex];
        }

        /// <summary>
        /// Writes each token followed by chSeparator, quoting the tokens that would not read back
        /// unchanged, so that getStringsFromTokenString gives the same tokens again.
        /// </summary>
        public static string getTokenStringFromStrings(string[] saTokens, char chSeparator)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string sToken in saTokens)
            {
                if (sToken.IndexOf(chSeparator) >= 0 || sToken.IndexOf(chQuote) >= 0 || sToken.Trim().Length != sToken.Length)
                {
                    sb.Append(getQuotedString(sToken));
                }
                else
                {
                    sb.Append(sToken);
                }
                sb.Append(chSeparator);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Position of the first value equal to sValue, or -1.
        /// </summary>
        public static int getIndexOf(string sValue, string[] saValues)
        {
            return Array.IndexOf(saValues, sValue);
        }

        /// <summary>
        /// The stored form of a value array: every value quoted and followed by ';', e.g.
        /// <c>"250";"0";</c>; a single value that reads back unchanged stays plain, e.g. a
        /// selector value <c>New Filter</c> or <c></c>.
        /// </summary>
        public static string EncodeAttributeValues(string[] saValues)
        {
            if (saValues.Length == 1 && getStringsFromTokenString(saValues[0], ';')[0] == saValues[0])
            {
                return saValues[0];
            }
            StringBuilder sb = new StringBuilder();
            foreach (string sValue in saValues)
            {
                sb.Append(getQuotedString(sValue));
                sb.Append(';');
            }
            return sb.ToString();
        }

        /// <summary>
        /// Reads a stored value array (quoted or plain: <c>250</c> or <c>1;2;3</c>). An empty text
        /// gives one empty value.
        /// </summary>
        public static string[] DecodeAttributeValues(string sValues)
        {
            return DecodeAttributeValues(sValues, 0);
        }

        /// <summary>
        /// As DecodeAttributeValues(sValues); with nArraySize greater than 0 the result has exactly
        /// that many values, cut off or filled up with "".
        /// </summary>
        public static string[] DecodeAttributeValues(string sValues, int nArraySize)
        {
            string[] saValues = getStringsFromTokenString(sValues, ';');
            if (nArraySize > 0 && saValues.Length != nArraySize)
            {
                string[] saSized = new string[nArraySize];
                for (int i = 0; i < nArraySize; i++)
                {
                    saSized[i] = i < saValues.Length ? saValues[i] : "";
                }
                saValues = saSized;
            }
            return saValues;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Reads <c>key=value</c> entries separated by chSeparator into a new list. Keys are
        /// trimmed, a later entry replaces an earlier one with the same key, and entries without
        /// '=' or with an empty key are skipped. null gives an empty list.
        /// </summary>
        public static NameValueList getPropertiesFromString(string sProperties, char chSeparator)
        {
            NameValueList nvlProperties = new NameValueList();
            if (sProperties == null)
            {
                return nvlProperties;
            }
            string s = sProperties;
            int nPos = 0;
            while (nPos < s.Length)
            {
                int nStart = nPos;
                while (nPos < s.Length && s[nPos] != '=' && s[nPos] != chSeparator)
                {
                    nPos++;
                }
                string sKey = s.Substring(nStart, nPos - nStart).Trim();
                if (nPos < s.Length && s[nPos] == '=')
                {
                    nPos++;
                    bool bQuoted;
                    string sValue = ReadValue(s, ref nPos, chSeparator, false, out bQuoted);
                    if (sKey.Length > 0)
                    {
                        nvlProperties[sKey] = sValue;
                    }
                }
                // skip the separator
                nPos++;
            }
            return nvlProperties;
        }

        #endregion

        #region Functions

        /// <summary>
        /// Reads a comma separated list of functions, <c>Name(a,"b, c"),Other()</c>, into one array
        /// per function: the name first, then the arguments. <c>Name()</c> and a bare
        /// <c>Name</c> have no arguments; <c>Name("")</c> has one empty argument. An empty text
        /// gives no functions.
        /// </summary>
        public static string[][] GetFunctionsWithArgsFromString(string sFunctions)
        {
            List<string[]> lFunctions = new List<string[]>();
            if (sFunctions == null)
            {
                return lFunctions.ToArray();
            }
            string s = sFunctions;
            int nPos = 0;
            while (true)
            {
                while (nPos < s.Length && (s[nPos] == ',' || Char.IsWhiteSpace(s[nPos])))
                {
                    nPos++;
                }
                if (nPos >= s.Length)
                {
                    break;
                }

                int nStart = nPos;
                while (nPos < s.Length && s[nPos] != '(' && s[nPos] != ',')
                {
                    nPos++;
                }
                List<string> lFunction = new List<string>();
                lFunction.Add(s.Substring(nStart, nPos - nStart).Trim());

                if (nPos < s.Length && s[nPos] == '(')
                {
                    nPos++;
                    while (nPos < s.Length && Char.IsWhiteSpace(s[nPos]))
                    {
                        nPos++;
                    }
                    if (nPos < s.Length && s[nPos] == ')')
                    {
                        // no arguments
                        nPos++;
                    }
                    else
                    {
                        while (true)
                        {
                            bool bQuoted;
                            lFunction.Add(ReadValue(s, ref nPos, ',', true, out bQuoted));
                            if (nPos >= s.Length)
                            {
                                // missing ')' at the end of the text
                                break;
                            }
                            char c = s[nPos];
                            nPos++;
                            if (c == ')')
                            {
                                break;
                            }
                        }
                    }
                }
                lFunctions.Add(lFunction.ToArray());
            }
            return lFunctions.ToArray();
        }

        #endregion

        #region Field widths

        /// <summary>
        /// Splits nTotal pixels into nCount fields following the ';' separated constraints, one per
        /// field: an absolute size ("24"), a percentage of nTotal ("25%", "2.5%"), or empty. Empty,
        /// missing and unreadable entries share what the others leave, as evenly as whole pixels
        /// allow (the first ones get one pixel more); then the widths add up to nTotal unless the
        /// fixed sizes alone exceed it. Example: 200, 3, "24;;25%" gives 24, 126, 50. Constraints
        /// beyond nCount are ignored.
        /// </summary>
        public static int[] GetFieldWidthsFromConstraints(int nTotal, int nCount, string sConstraints)
        {
            return GetFieldWidths(nTotal, nCount, sConstraints, true);
        }

        /// <summary>
        /// As GetFieldWidthsFromConstraints, but empty, missing and unreadable entries are 0 and
        /// nothing is shared out, e.g. margins: 100, 4, "5;10%" gives 5, 10, 0, 0.
        /// </summary>
        public static int[] GetFieldWidthsFromConstraints2(int nTotal, int nCount, string sConstraints)
        {
            return GetFieldWidths(nTotal, nCount, sConstraints, false);
        }

        private static int[] GetFieldWidths(int nTotal, int nCount, string sConstraints, bool bShareRest)
        {
            if (nCount <= 0)
            {
                return new int[0];
            }
            if (nTotal < 0)
            {
                nTotal = 0;
            }
            int[] naWidths = new int[nCount];
            bool[] baFlexible = new bool[nCount];
            string[] saConstraints = getStringsFromTokenString(sConstraints == null ? "" : sConstraints.Trim(), ';');

            int nFixedSum = 0;
            int nFlexibleCount = 0;
            for (int i = 0; i < nCount; i++)
            {
                string sConstraint = i < saConstraints.Length ? saConstraints[i].Trim() : "";
                int nWidth;
                if (TryGetWidth(nTotal, sConstraint, out nWidth))
                {
                    naWidths[i] = nWidth;
                    nFixedSum += nWidth;
                }
                else
                {
                    baFlexible[i] = true;
                    nFlexibleCount++;
                }
            }

            if (bShareRest && nFlexibleCount > 0)
            {
                int nRest = Math.Max(0, nTotal - nFixedSum);
                int nShare = nRest / nFlexibleCount;
                int nRemainder = nRest % nFlexibleCount;
                for (int i = 0; i < nCount; i++)
                {
                    if (baFlexible[i])
                    {
                        naWidths[i] = nShare;
                        if (nRemainder > 0)
                        {
                            naWidths[i]++;
                            nRemainder--;
                        }
                    }
                }
            }
            return naWidths;
        }

        /// <summary>
        /// False for an empty or unreadable constraint. Negative sizes count as 0; percentages are
        /// rounded down to whole pixels.
        /// </summary>
        private static bool TryGetWidth(int nTotal, string sConstraint, out int nWidth)
        {
            nWidth = 0;
            if (sConstraint.Length == 0)
            {
                return false;
            }
            if (sConstraint.EndsWith("%"))
            {
                double dPercent;
                if (!double.TryParse(sConstraint.Substring(0, sConstraint.Length - 1).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out dPercent))
                {
                    return false;
                }
                nWidth = (int)Math.Floor(nTotal * dPercent / 100.0 + 1e-6);
            }
            else
            {
                if (!int.TryParse(sConstraint, NumberStyles.Integer, CultureInfo.InvariantCulture, out nWidth))
                {
                    return false;
                }
            }
            if (nWidth < 0)
            {
                nWidth = 0;
            }
            return true;
        }

        #endregion

        #region Other

        /// <summary>
        /// Keeps letters and digits only; every other character is dropped, or replaced by '_' when
        /// bReplaceWithUnderscore is set (so that different texts stay different more often).
        /// </summary>
        public static string RemoveSpecialCharacter(string s, bool bReplaceWithUnderscore)
        {
            StringBuilder sb = new StringBuilder(s.Length);
            foreach (char c in s)
            {
                if (Char.IsLetterOrDigit(c))
                {
                    sb.Append(c);
                }
                else if (bReplaceWithUnderscore)
                {
                    sb.Append('_');
                }
            }
            return sb.ToString();
        }

        #endregion
    }
}
