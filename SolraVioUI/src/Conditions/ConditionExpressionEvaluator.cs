/*
 * Tokenizes and checks a condition expression in which numbers appear inside braces and are
 * combined with comparison, logical and grouping operators. The constructor runs Parse, which
 * pulls tokens one at a time from GetNextToken, rejects bad syntax with ArgumentException and
 * appends each braced number to _expression in order. Operators and open braces are pushed onto a
 * stack local to Parse whose front is its top, and a closing brace must find an open brace there.
 * GetNextToken matches reserved tokens by narrowing a candidate list one character at a time and
 * reads any other run of characters as an identifier.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolraVio.UI.Conditions
{
    class ConditionExpressionEvaluator
    {
        /// <summary>
        /// Entry for an operator pushed onto the parse stack; as a struct it is boxed when inserted
        /// into the List&lt;object&gt;.
        /// </summary>
        private struct Operation
        {
            public Action action;
            public int priority;
        }

        enum TokenKind { Reserved, Identifier, Unknown }

        private static Operation gt = new Operation { action = null, priority = 1 };
        private static Operation lt = new Operation { action = null, priority = 1 };
        private static Operation ge = new Operation { action = null, priority = 1 };
        private static Operation le = new Operation { action = null, priority = 1 };
        private static Operation ne = new Operation { action = null, priority = 1 };
        private static Operation and = new Operation { action = null, priority = 1 };
        private static Operation or = new Operation { action = null, priority = 1 };
        private static Operation xor = new Operation { action = null, priority = 1 };
        private static Operation not = new Operation { action = null, priority = 1 };

        /// <summary>
        /// Characters that can belong to a reserved token; any of them ends an identifier. '=' is
        /// listed even though no token starts with it, so a lone '=' becomes an Unknown token.
        /// </summary>
        private char[] reservedChars = { '(', ')', '>', '<', '=', '!', '&', '|', '^', '{', '}' };

        private readonly string[] reservedTokens =
        {
            "(", ")", ">", "<", ">=", "<=", "!=", "&&", "||", "^^", "!", "{", "}"
        };

        /// <summary>
        /// Numbers read from inside braces, in the order they appear; for "{0} &amp;&amp; {1}" it
        /// holds [0, 1].
        /// </summary>
        private List<object> _expression;

        public ConditionExpressionEvaluator(string expression)
        {
            _expression = new List<object>();
            Parse(expression);
        }

        public bool IsSatisfied(object[] values)
        {
            return false;
        }

        private void Parse(string condition)
        {
            // Offset where the scan for the current token began, including its leading whitespace;
            // it is used only in error messages.
            var index = 0;
            var nextOffset = 0;
            var stack = new List<object>();

            var token = GetNextToken(condition, nextOffset, out nextOffset);

            // Set after "{" so that only a number may follow, and cleared once one is read.
            var isIdentifierExpected = false;

            while (token != null)
            {
                if (token.Item2 == TokenKind.Unknown)
                {
                    throw new ArgumentException(string.Format("Unexpected token {0} at {1}", token.Item1, index));
                }
                if (token.Item2 == TokenKind.Reserved)
                {
                    if (isIdentifierExpected)
                    {
                        throw new ArgumentException(string.Format("Invalid expression syntax. Identifier expected at {0}", index));
                    }
                    switch (token.Item1)
                    {
                        case "(":
                            // Index 0 is the top of the stack, so Insert(0, ...) pushes and
                            // RemoveAt(0) pops.
                            stack.Insert(0, "(");
                            break;
                        case ">":
                            stack.Insert(0, gt);
                            break;
                        case "<":
                            stack.Insert(0, lt);
                            break;
                        case ">=":
                            stack.Insert(0, ge);
                            break;
                        case "<=":
                            stack.Insert(0, le);
                            break;
                        case "!=":
                            stack.Insert(0, ne);
                            break;
                        case "&&":
                            stack.Insert(0, and);
                            break;
                        case "||":
                            stack.Insert(0, or);
                            break;
                        case "^^":
                            stack.Insert(0, xor);
                            break;
                        case "!":
                            stack.Insert(0, not);
                            break;
                        case "{":
                            stack.Insert(0, "{");
                            isIdentifierExpected = true;
                            break;
                        case "}":
                            // A "}" on an empty stack makes stack[0] throw
                            // ArgumentOutOfRangeException before the check. A "}" whose top entry
                            // is an operator or "(" throws ArgumentException instead.
                            if (stack[0] is String && (string)stack[0] == "{")
                            {
                                stack.RemoveAt(0);
                            }
                            else
                            {
                                throw new ArgumentException(string.Format("Invalid expression syntax at {0}", index));
                            }
                            break;
                    }
                }
                else
                {
                    // Identifiers are only accepted right after "{", so "{0}" parses but a bare
                    // "0" throws.
                    if (!isIdentifierExpected)
                    {
                        throw new ArgumentException(string.Format("Invalid expression syntax at {0}", index));
                    }
                    int id;
                    // An identifier is any run of characters that are neither reserved nor
                    // whitespace, so "{a}" reaches this check and fails to parse as an int.
                    if (!int.TryParse(token.Item1, out id))
                    {
                        throw new ArgumentException(string.Format("Invalid number format at {0}", index));
                    }
                    _expression.Add(id);
                    isIdentifierExpected = false;
                }

                index = nextOffset;
                token = GetNextToken(condition, nextOffset, out nextOffset);
            }
        }

        /// <summary>
        /// Returns the next token with its kind and sets newOffset past it, or returns null when
        /// only whitespace remains. Leading whitespace is skipped. A token whose first character is
        /// in reservedChars is read as reserved; any other token is read as an identifier.
        /// </summary>
        private Tuple<string, TokenKind> GetNextToken(string str, int offset, out int newOffset)
        {
            var resultToken = "";
            var resultKind = TokenKind.Unknown;

            newOffset = 0;
            string[] candidateTokens = null;
            var subTokenOffset = 0;

            var firstLetter = true;
            var reserved = true;
            // hasSeparator marks a token that ended on a character that cannot continue it, and it
            // forces the Unknown kind.
            var hasSeparator = false;

            while (offset < str.Length)
            {
                var symbol = str[offset];
                if (Char.IsWhiteSpace(symbol))
                {
                    if (firstLetter)
                    {
                        offset++;
                        continue;
                    }
                    else
                    {
                        break;
                    }
                }
                if (reservedChars.Contains(symbol))
                {
                    // An identifier stops at a reserved character without consuming it, leaving it
                    // for the next call.
                    if (!reserved)
                    {
                        break;
                    }
                    else
                    {
                        if (firstLetter)
                        {
                            // For '>' the candidates are ">" and ">="; for '&' the only candidate
                            // is "&&", whose length 2 does not yet end the token.
                            candidateTokens = reservedTokens.Where(item => subTokenOffset < item.Length && item[subTokenOffset] == symbol).ToArray();
                            subTokenOffset++;
                        }
                        else
                        {
                            // A character that continues no candidate ends the token before it, so
                            // ">{" is ">" and then "{".
                            var nextTokens = candidateTokens.Where(item => subTokenOffset < item.Length && item[subTokenOffset] == symbol).ToArray();
                            if (nextTokens.Length == 0)
                            {
                                break;
                            }
                            candidateTokens = nextTokens;
                            subTokenOffset++;
                        }
                        // A single remaining candidate whose full length has been read ends the
                        // token at once, as with "(" or ">=", without looking at the next
                        // character.
                        if (candidateTokens.Length == 1)
                        {
                            if (candidateTokens[0].Length == subTokenOffset)
                            {
                                resultToken += symbol;
                                offset++;
                                break;
                            }
                        }
                        else if (candidateTokens.Length == 0)
                        {
                            // A first character that starts no token, such as '=', is consumed and
                            // returned as Unknown.
                            resultToken += symbol;
                            offset++;
                            hasSeparator = true;
                            break;
                        }
                    }
                }
                else
                {
                    if (firstLetter)
                    {
                        reserved = false;
                    }
                    // A letter or digit right after a reserved start, as in ">5", is consumed and
                    // marks the token Unknown, so Parse then throws.
                    if (reserved)
                    {
                        offset++;
                        hasSeparator = true;
                        break;
                    }
                }
               
                resultToken += symbol;
                firstLetter = false;
                offset++;
            }

            if (!hasSeparator && resultToken.Length != 0)
            {
                if (reserved)
                {
                    // Only a candidate exactly as long as the text read counts: ">" followed by a
                    // space gives ">", while a lone "&" leaves no candidate and stays Unknown.
                    candidateTokens = candidateTokens.Where(item => item.Length == subTokenOffset).ToArray();
                    if (candidateTokens.Length == 1)
                    {
                        resultKind = TokenKind.Reserved;
                    }
                }
                else
                {
                    resultKind = TokenKind.Identifier;
                }
            }
            // newOffset points just past the token, or at the reserved character that ended an
            // identifier.
            newOffset = offset;
            if (resultToken.Length == 0)
            {
                return null;
            }
            return Tuple.Create(resultToken, resultKind);
        }
    }
}
