/*
 * Provides small numeric helpers and a decimal expression evaluator. Calculate(String, ...) strips
 * blanks, wraps the text in brackets and builds a Brackets tree recording each bracket's offset
 * and length. The private Calculate evaluates each bracket recursively, turning its text into a
 * list of operand strings, decimals and Operator objects. Signs are folded into operands, * and /
 * are applied left to right, and whatever remains is summed. Single letters stand for args, with a
 * or A being args[0].
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Lorvara
{
    public static class Math
    {
        /// <summary>
        /// 254 tenths of a millimetre make one inch (25.4 mm).
        /// </summary>
        public const Int32 INCH_IN_TENTHS_MILLIMETER = 254;

        /// <summary>
        /// An empty array gives default(T). Among equal values the first is kept, because only a
        /// strictly smaller value replaces it.
        /// </summary>
        public static T Min<T>(params T[] source) where T: IComparable<T>
        {
            if (source.Length == 0)
                return default(T);

            var ret = source[0];
            for (var i = 1; i < source.Length; i++)
                if (ret.CompareTo(source[i]) > 0)
                    ret = source[i];
            return ret;
        }
        /// <summary>
        /// Mirrors Min; ties likewise keep the earliest element.
        /// </summary>
        public static T Max<T>(params T[] source) where T : IComparable<T>
        {
            if (source.Length == 0)
                return default(T);

            var ret = source[0];
            for (var i = 1; i < source.Length; i++)
                if (ret.CompareTo(source[i]) < 0)
                    ret = source[i];
            return ret;
        }

        /// <summary>
        /// Aggregate without a seed throws InvalidOperationException on an empty array. Integer
        /// sums wrap instead of throwing, so Sum((Byte)200, (Byte)100) is 44. Decimal addition
        /// throws OverflowException even inside unchecked.
        /// </summary>
        public static Byte Sum(params Byte[] source) => source.Aggregate((x, y) => unchecked((Byte)(x + y)));
        public static SByte Sum(params SByte[] source) => source.Aggregate((x, y) => unchecked((SByte)(x + y)));
        public static Int16 Sum(params Int16[] source) => source.Aggregate((x, y) => unchecked((Int16)(x + y)));
        public static UInt16 Sum(params UInt16[] source) => source.Aggregate((x, y) => unchecked((UInt16)(x + y)));
        public static Int32 Sum(params Int32[] source) => source.Aggregate((x, y) => unchecked((Int32)(x + y)));
        public static UInt32 Sum(params UInt32[] source) => source.Aggregate((x, y) => unchecked((UInt32)(x + y)));
        public static Single Sum(params Single[] source) => source.Aggregate((x, y) => unchecked((Single)(x + y)));
        public static Int64 Sum(params Int64[] source) => source.Aggregate((x, y) => unchecked((Int64)(x + y)));
        public static UInt64 Sum(params UInt64[] source) => source.Aggregate((x, y) => unchecked((UInt64)(x + y)));
        public static Double Sum(params Double[] source) => source.Aggregate((x, y) => unchecked((Double)(x + y)));
        public static Decimal Sum(params Decimal[] source) => source.Aggregate((x, y) => unchecked((Decimal)(x + y)));

        /// <summary>
        /// Example: Calculate("a*2 + 1", 3) is read as (a*2+1) with a = 3, giving 7.
        /// </summary>
        public static Decimal Calculate(String expression, params Decimal[] args)
        {
            // Blanks are removed before parsing, so "1 2" reads as 12. The added outer brackets
            // become the root bracket spanning the whole text.
            expression = '(' + expression.Replace(" ", "").Replace("\t", "") + ')';

            var rootBracket = new Brackets
            {
                Offset = 0,
                Length = expression.Length
            };
            // The loop skips the added outer brackets. Any ')' reached here has no '(' before it,
            // because AnalyseExpression consumes each matched pair and leaves i on its ')'.
            for (var i = 1; i < expression.Length - 1; i++)
            {
                switch (expression[i])
                {
                    case '(':
                        var childBracket = new Brackets() { Offset = i };
                        AnalyseExpression(childBracket, expression, ref i);
                        if (childBracket.Length < 0)
                            throw new ArithmeticException("Bracket not closed");
                        rootBracket.Childs.Add(childBracket);
                        break;
                    case ')':
                        throw new ArithmeticException("Bracket not opened");
                }
            }
            return Calculate(rootBracket, expression, args);
        }

        /// <summary>
        /// Scans from the character after b.Offset to the matching ')', recursing into nested
        /// brackets. If the text ends first, b.Length stays -1, which the caller reports as not
        /// closed; the ')' added around the whole input is never taken as a match.
        /// </summary>
        private static void AnalyseExpression(Brackets b, String expression, ref Int32 i)
        {
            i++;
            while (i < expression.Length - 1)
            {
                switch (expression[i])
                {
                    case '(':
                        var childBracket = new Brackets() { Offset = i };
                        AnalyseExpression(childBracket, expression, ref i);
                        if (childBracket.Length < 0)
                            throw new ArithmeticException("Bracket not closed");
                        b.Childs.Add(childBracket);
                        break;
                    case ')':
                        b.Length = i - b.Offset + 1;
                        return;
                }
                i++;
            }
        }

        /// <summary>
        /// Splits the text of b outside its child brackets at + - * / into operand strings and
        /// Operator objects; each child is evaluated recursively and enters as a decimal. Example:
        /// "(2(3+1))" gives ["2", *, 4], which evaluates to 8.
        /// </summary>
        private static Decimal Calculate(Brackets b, String expression, params Decimal[] args)
        {
            var stringBuffer = new List<Object>();
            // Starts after the opening '('; b.Offset + b.Length - 1 is the index of the closing
            // ')'.
            var offset = b.Offset + 1;

            // Operands standing next to each other are multiplied, so 2(3), (2)(3) and (2)3 all
            // mean 2*3.
            void AddOperand(Object operand)
            {
                if (stringBuffer.Count > 0 && !(stringBuffer[stringBuffer.Count - 1] is Operator))
                    stringBuffer.Add(Operator.Multiply);
                stringBuffer.Add(operand);
            }

            for (var i = 0; i < b.Childs.Count; i++)
            {
                // Only the text before the next child is scanned here; the child's own characters
                // are handled by the recursive call.
                for (var j = offset; j < b.Childs[i].Offset; j++)
                    switch (expression[j])
                    {
                        case '+':
                        case '-':
                        case '*':
                        case '/':
                            var str = expression.Substring(offset, j - offset);
                            if (str.Length > 0)
                                AddOperand(str);

                            switch (expression[j])
                            {
                                case '+': stringBuffer.Add(Operator.Add); break;
                                case '-': stringBuffer.Add(Operator.Subtract); break;
                                case '*': stringBuffer.Add(Operator.Multiply); break;
                                case '/': stringBuffer.Add(Operator.Divide); break;
                            }
                            offset = j + 1;
                            break;
                    }
                var strFixed = expression.Substring(offset, b.Childs[i].Offset - offset);
                if (strFixed.Length > 0)
                    AddOperand(strFixed);
                AddOperand(Calculate(b.Childs[i], expression, args));
                offset = b.Childs[i].Offset + b.Childs[i].Length;
            }

            // Applies the same split to the text after the last child, or to all of the text when
            // there are no children.
            for (var i = offset; i < b.Offset + b.Length - 1; i++)
                switch (expression[i])
                {
                    case '+':
                    case '-':
                    case '*':
                    case '/':
                        var str = expression.Substring(offset, i - offset);
                        if (str.Length > 0)
                            AddOperand(str);

                        switch (expression[i])
                        {
                            case '+': stringBuffer.Add(Operator.Add); break;
                            case '-': stringBuffer.Add(Operator.Subtract); break;
                            case '*': stringBuffer.Add(Operator.Multiply); break;
                            case '/': stringBuffer.Add(Operator.Divide); break;
                        }
                        offset = i + 1;
                        break;
                }
            var s = expression.Substring(offset, b.Offset + b.Length - 1 - offset);
            if (s.Length > 0)
                AddOperand(s);

            for (var i = stringBuffer.Count - 2; i >= 0; i--)
            {
                // Convert + and - operator in front of argument without operator to negative value
                // (10 -5) == 10 -5
                // (10 - 5) == 10 - 5
                // (10 -5 +1) == 10 - 5 + 1
                if (stringBuffer[i] is Operator && !(stringBuffer[i + 1] is Operator))
                {
                    if (stringBuffer[i] is AddOperator || stringBuffer[i] is SubtractOperator)
                    {
                        // An Add or Subtract followed by an operand becomes that signed value, 0 ±
                        // operand. Trace: "10-5" goes from ["10", -, "5"] to ["10", -5], and the
                        // final sum gives 5. "10--5" folds twice into ["10", 5], giving 15.
                        stringBuffer[i] = (stringBuffer[i] as Operator).Calculate(Decimal.Zero, ParseObjectString(stringBuffer[i + 1], args));
                        stringBuffer.RemoveAt(i + 1);
                        i++;
                    }
                }
            }

            if (stringBuffer.Count > 0)
            {
                // Execute every other operator
                foreach (Operator[] ops in Operator.Priority)
                    for (var j = 0; j < stringBuffer.Count; j++)
                        if (stringBuffer[j] is Operator && Array.IndexOf(ops, stringBuffer[j]) >= 0)
                        {
                            // An operator at either end lacks an operand on one side, so it
                            // throws.
                            if (j - 1 >= 0 && j + 1 < stringBuffer.Count)
                            {
                                stringBuffer[j] = (stringBuffer[j] as Operator).Calculate(ParseObjectString(stringBuffer[j - 1], args), ParseObjectString(stringBuffer[j + 1], args));
                                
                                stringBuffer.RemoveAt(j + 1);
                                stringBuffer.RemoveAt(j - 1);
                                // The result now sits at j - 1, so j-- followed by j++ lands on
                                // the next operator. This keeps equal priorities left to right:
                                // 8/4/2 becomes [2, /, "2"] and then 1.
                                j--;
                            }
                            else
                                throw new ArithmeticException("Invalid arithimetic operation");
                        }
                // After folding, the items left are signed terms and are added together. For
                // example, "2*3-4" becomes [6, -4] and returns 2.
                return stringBuffer.Select(x => ParseObjectString(x, args)).Aggregate((x, y) => Operator.Add.Calculate(x, y));
            }

            // Empty brackets such as "()" give 0.
            return Decimal.Zero;
        }
        /// <summary>
        /// Decimals from child brackets or folded signs pass through unchanged. Strings are split
        /// so that each letter is its own factor, and all factors are then multiplied.
        /// </summary>
        private static Decimal ParseObjectString(Object expression, params Decimal[] args)
        {
            if (expression is String)
            {
                var stringBuilder = new StringBuilder((String)expression);
                for (var i = stringBuilder.Length - 1; i >= 0; i--)
                {
                    var val = stringBuilder[i];
                    // Letters A–Z and a–z get a '*' on each side unless one is already there, so
                    // "2x" becomes "2*x" and "xy" becomes "x*y". Every letter counts, so "1e5"
                    // reads as 1*e*5, not as exponent notation.
                    if ((val >= '\x41' && val <= '\x5A') || (val >= '\x61' && val <= '\x7A'))
                    {
                        if ((i + 1) < stringBuilder.Length && stringBuilder[i + 1] != '*')
                            stringBuilder.Insert(i + 1, '*');
                        stringBuilder.Insert(i, '*');
                    }
                }
                // Trim removes a leading or trailing '*' before the split.
                return stringBuilder.ToString().Trim('*').Split('*').Select(x => ParseNumeric(x, args)).Aggregate((x, y) => Operator.Multiply.Calculate(x, y));
            }
            return (Decimal)expression;
        }

        private static Decimal ParseNumeric(String expression, params Decimal[] args)
        {
            // A single letter indexes args from a or A at 0, so "c" is args[2]. A letter past the
            // end of args throws IndexOutOfRangeException.
            if (expression.Length == 1)
            {
                var val = expression[0];
                if (val >= '\x41' && val <= '\x5A')
                    return args[expression[0] - '\x41'];
                if (val >= '\x61' && val <= '\x7A')
                    return args[expression[0] - '\x61'];
            }
            // Anything else must be a decimal literal in invariant culture, with '.' as the
            // separator.
            return Decimal.Parse(expression, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Priority lookup uses Array.IndexOf with default reference equality, so only the four
        /// shared instances below are recognised.
        /// </summary>
        public abstract class Operator
        {
            public static readonly Operator Add = new AddOperator();
            public static readonly Operator Subtract = new SubtractOperator();
            public static readonly Operator Divide = new DivideOperator();
            public static readonly Operator Multiply = new MultiplyOperator();

            /// <summary>
            /// Multiplications and divisions are applied first, then additions and subtractions,
            /// each pass left to right.
            /// </summary>
            public static readonly Operator[][] Priority = new Operator[][] { new Operator[] { Multiply, Divide }, new Operator[] { Add, Subtract } };

            protected Operator() { }
            public abstract Decimal Calculate(Decimal left, Decimal right);
        }

        public class AddOperator : Operator
        {
            public override Decimal Calculate(Decimal left, Decimal right) => left + right;
        }
        public class SubtractOperator : Operator
        {
            public override Decimal Calculate(Decimal left, Decimal right) => left - right;
        }
        public class DivideOperator : Operator
        {
            /// <summary>
            /// Decimal division by zero throws DivideByZeroException.
            /// </summary>
            public override Decimal Calculate(Decimal left, Decimal right) => left / right;
        }
        public class MultiplyOperator : Operator
        {
            public override Decimal Calculate(Decimal left, Decimal right) => left * right;
        }

        /// <summary>
        /// Offset is the index of '(' and Length runs from it through the matching ')'. Length
        /// stays -1 until that ')' is found, which is how an unclosed bracket is detected.
        /// </summary>
        private class Brackets
        {
            /// <summary>
            /// Children are added in the order they appear, and the evaluation loop relies on this
            /// order to scan the text between them.
            /// </summary>
            public List<Brackets> Childs = new List<Brackets>();
            public Int32 Offset = -1;
            public Int32 Length = -1;
        }
    }
}
