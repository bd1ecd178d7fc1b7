// Stand-in for System.Management (WMI), serving this machine as the target PC: Mono's System.Management
// is not implemented and the managed PCs are not here. A parser for the WQL that the callers send:
// select <properties | *> from <class> [where <property> <op> <value> [and ...]].
using System;
using System.Collections.Generic;
using System.Text;

namespace System.Management
{
    /// <summary>
    /// Wql.Parse tokenizes a WQL string, then reads the select list, the class and the where
    /// conditions in that order into a WqlQuery, and throws InvalidQuery on anything else.
    /// </summary>
    internal class WqlCondition
    {
        public string Property;
        public string Operator;
        public string Value;
    }

    internal class WqlQuery
    {
        public List<string> Properties = new List<string>();  // empty for *
        public string ClassName;
        public List<WqlCondition> Conditions = new List<WqlCondition>();
    }

    internal static class Wql
    {
        private const string Operators = "=<>!";
        private static readonly string[] ComparisonOperators = { "=", "<>", "!=", "<", ">", "<=", ">=" };

        public static WqlQuery Parse(string wql)
        {
            List<string> tokens = Tokenize(wql);
            WqlQuery query = new WqlQuery();
            int i = 0;
            Expect(tokens, ref i, "select", wql);
            if (Peek(tokens, i) == "*")
                i++;
            else
            {
                query.Properties.Add(Word(tokens, ref i, wql));
                while (Peek(tokens, i) == ",")
                {
                    i++;
                    query.Properties.Add(Word(tokens, ref i, wql));
                }
            }
            Expect(tokens, ref i, "from", wql);
            query.ClassName = Word(tokens, ref i, wql);
            if (i < tokens.Count)
            {
                Expect(tokens, ref i, "where", wql);
                // Unlike WQL, which also has OR, NOT, LIKE, ISA and parentheses, this parser
                // accepts only comparisons joined by AND and throws InvalidQuery on anything else.
                while (true)
                {
                    WqlCondition condition = new WqlCondition();
                    condition.Property = Word(tokens, ref i, wql);
                    condition.Operator = Peek(tokens, i++);
                    if (Array.IndexOf(ComparisonOperators, condition.Operator) < 0)
                        throw Invalid(wql);
                    string value = Peek(tokens, i++);
                    if (value == null || Array.IndexOf(ComparisonOperators, value) >= 0)
                        throw Invalid(wql);
                    condition.Value = value[0] == '\'' ? value.Substring(1) : value;
                    query.Conditions.Add(condition);
                    if (i == tokens.Count)
                        break;
                    Expect(tokens, ref i, "and", wql);
                }
            }
            return query;
        }

        /// <summary>Undoes the backslash escapes of a WQL string literal (\\ and \').</summary>
        public static string Unescape(string s)
        {
            StringBuilder sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                    i++;
                sb.Append(s[i]);
            }
            return sb.ToString();
        }

        // Words, ",", "*", operators; a string literal becomes ' followed by its unescaped text.
        private static List<string> Tokenize(string wql)
        {
            List<string> tokens = new List<string>();
            int i = 0;
            while (i < wql.Length)
            {
                char c = wql[i];
                if (char.IsWhiteSpace(c))
                    i++;
                else if (c == '\'' || c == '"')
                {
                    StringBuilder sb = new StringBuilder("'");
                    i++;
                    while (i < wql.Length && wql[i] != c)
                    {
                        if (wql[i] == '\\' && i + 1 < wql.Length)
                            i++;
                        sb.Append(wql[i++]);
                    }
                    if (i >= wql.Length)
                        throw Invalid(wql);
                    i++;
                    tokens.Add(sb.ToString());
                }
                else if (c == ',' || c == '*')
                {
                    tokens.Add(c.ToString());
                    i++;
                }
                else if (Operators.IndexOf(c) >= 0)
                {
                    int length = i + 1 < wql.Length && Array.IndexOf(ComparisonOperators, wql.Substring(i, 2)) >= 0 ? 2 : 1;
                    tokens.Add(wql.Substring(i, length));
                    i += length;
                }
                else
                {
                    int start = i;
                    while (i < wql.Length && !char.IsWhiteSpace(wql[i]) && ",*'\"".IndexOf(wql[i]) < 0
                           && Operators.IndexOf(wql[i]) < 0)
                        i++;
                    tokens.Add(wql.Substring(start, i - start));
                }
            }
            return tokens;
        }

        private static string Peek(List<string> tokens, int i)
        {
            return i < tokens.Count ? tokens[i] : null;
        }

        private static void Expect(List<string> tokens, ref int i, string keyword, string wql)
        {
            if (!string.Equals(Peek(tokens, i), keyword, StringComparison.OrdinalIgnoreCase))
                throw Invalid(wql);
            i++;
        }

        private static string Word(List<string> tokens, ref int i, string wql)
        {
            string token = Peek(tokens, i);
            if (token == null || !(char.IsLetter(token[0]) || token[0] == '_'))
                throw Invalid(wql);
            i++;
            return token;
        }

        private static ManagementException Invalid(string wql)
        {
            return new ManagementException(ManagementStatus.InvalidQuery, "Invalid query: " + wql);
        }
    }
}
