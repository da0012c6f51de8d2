/*
 * Evaluates an arithmetic string by recursive descent. ResolveExpression creates an evaluator that
 * holds the text and a cursor, nPos. ParseSum, ParseProduct and ParseFactor each handle one
 * precedence level, call one another and advance that cursor, so * and / bind tighter than + and
 * -. All arithmetic runs in double, and only the final result is narrowed to float. Errors surface
 * as a FormatException that reports where the cursor stopped.
 */
using System;
using System.Globalization;

namespace de.dordato.util
{
    /// <summary>
    /// Evaluates arithmetic expressions such as "10 + 2.5 * (4 - 1)": numbers in invariant
    /// notation (with optional exponent), + - * /, unary signs and parentheses, with the usual
    /// precedence.
    /// </summary>
    public class ArithmeticExpressionEvaluator
    {
        private string sExpression;
        /// <summary>
        /// Index of the next unread character, shared by every parsing method and only ever moved
        /// forward.
        /// </summary>
        private int nPos;

        private ArithmeticExpressionEvaluator(string sExpression)
        {
            this.sExpression = sExpression;
            this.nPos = 0;
        }

        /// <summary>
        /// Throws a FormatException when sExpression is not a complete expression.
        /// </summary>
        public static float ResolveExpression(string sExpression)
        {
            ArithmeticExpressionEvaluator evaluator = new ArithmeticExpressionEvaluator(sExpression);
            double dResult = evaluator.ParseSum();
            evaluator.SkipWhiteSpace();
            // Leftover input after a complete sum is an error: "1 2" parses 1, then stops at '2'
            // and throws.
            if (evaluator.nPos < sExpression.Length)
            {
                throw evaluator.Error("unexpected '" + sExpression[evaluator.nPos] + "'");
            }
            // A double beyond float range becomes infinity here.
            return (float)dResult;
        }

        // sum := product (('+' | '-') product)*
        private double ParseSum()
        {
            double dValue = ParseProduct();
            // Operators are applied left to right, so "8 - 2 - 1" gives (8-2)-1 = 5.
            while (true)
            {
                SkipWhiteSpace();
                if (Accept('+'))
                {
                    dValue += ParseProduct();
                }
                else if (Accept('-'))
                {
                    dValue -= ParseProduct();
                }
                else
                {
                    return dValue;
                }
            }
        }

        // product := factor (('*' | '/') factor)*
        private double ParseProduct()
        {
            double dValue = ParseFactor();
            while (true)
            {
                SkipWhiteSpace();
                if (Accept('*'))
                {
                    dValue *= ParseFactor();
                }
                else if (Accept('/'))
                {
                    // A zero divisor gives infinity or NaN, as double division does, with no
                    // exception.
                    dValue /= ParseFactor();
                }
                else
                {
                    return dValue;
                }
            }
        }

        // factor := ('+' | '-') factor | '(' sum ')' | number
        private double ParseFactor()
        {
            SkipWhiteSpace();
            // Signs recurse, so "--3" is 3 and "-2*3" negates only the factor 2.
            if (Accept('+'))
            {
                return ParseFactor();
            }
            if (Accept('-'))
            {
                return -ParseFactor();
            }
            if (Accept('('))
            {
                double dValue = ParseSum();
                SkipWhiteSpace();
                if (!Accept(')'))
                {
                    throw Error("')' expected");
                }
                return dValue;
            }
            return ParseNumber();
        }

        private double ParseNumber()
        {
            int nStart = nPos;
            // The number of dots is not checked here: "1.2.3" is scanned whole and then rejected
            // by TryParse.
            while (nPos < sExpression.Length && (Char.IsDigit(sExpression[nPos]) || sExpression[nPos] == '.'))
            {
                nPos++;
            }
            // An exponent is taken only when digits follow, optionally after a sign; in "2e" the
            // 'e' stays unread and ResolveExpression reports it.
            if (nPos > nStart && nPos < sExpression.Length && (sExpression[nPos] == 'e' || sExpression[nPos] == 'E'))
            {
                int nExponent = nPos + 1;
                if (nExponent < sExpression.Length && (sExpression[nExponent] == '+' || sExpression[nExponent] == '-'))
                {
                    nExponent++;
                }
                if (nExponent < sExpression.Length && Char.IsDigit(sExpression[nExponent]))
                {
                    nPos = nExponent;
                    while (nPos < sExpression.Length && Char.IsDigit(sExpression[nPos]))
                    {
                        nPos++;
                    }
                }
            }
            double dValue;
            // An empty scan, e.g. at ")" or at the end of the text, means no number. ParseFactor
            // has already skipped leading whitespace.
            if (nPos == nStart || !double.TryParse(sExpression.Substring(nStart, nPos - nStart), NumberStyles.Float, CultureInfo.InvariantCulture, out dValue))
            {
                throw Error("number expected");
            }
            return dValue;
        }

        private bool Accept(char c)
        {
            if (nPos < sExpression.Length && sExpression[nPos] == c)
            {
                nPos++;
                return true;
            }
            return false;
        }

        private void SkipWhiteSpace()
        {
            while (nPos < sExpression.Length && Char.IsWhiteSpace(sExpression[nPos]))
            {
                nPos++;
            }
        }

        private FormatException Error(string sReason)
        {
            return new FormatException("Expression '" + sExpression + "' at position " + nPos + ": " + sReason + ".");
        }
    }
}
