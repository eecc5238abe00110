// Stands in for the Drive API v2 search query ("q") the Drive server evaluates: terms
// "field = value" or "field != value" on title, mimeType and trashed, and "'id' in parents",
// joined by "and"; string values in single quotes with \' and \\ escapes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using File = Google.Apis.Drive.v2.Data.File;

namespace Google.Apis.StandIn
{
    /// <summary>
    /// Turns a search string into one predicate. Tokenize splits it into words, operators and
    /// quoted strings, and ParseTerm turns each three-token term into a test. Parse then chains the
    /// tests with a logical and. A null or empty query matches every file, and any other form gives
    /// a 400 error.
    /// </summary>
    internal static class Query
    {
        private class Token
        {
            internal bool Quoted;
            internal string Text;

            internal bool Is(string word)
            {
                return !Quoted && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);
            }
        }

        internal static Func<File, bool> Parse(string q)
        {
            var tokens = Tokenize(q ?? string.Empty);
            Func<File, bool> result = x => true;
            var i = 0;
            while (i < tokens.Count)
            {
                var term = ParseTerm(tokens, ref i, q);
                var previous = result;
                result = x => previous(x) && term(x);
                if (i < tokens.Count)
                {
                    // Drive also accepts or, not, parentheses and the contains operator; here any
                    // joiner but and is refused with 400.
                    if (!tokens[i].Is("and")) throw Invalid(q);
                    i++;
                    if (i == tokens.Count) throw Invalid(q);
                }
            }
            return result;
        }

        private static Func<File, bool> ParseTerm(List<Token> tokens, ref int i, string q)
        {
            if (i + 3 > tokens.Count) throw Invalid(q);
            var first = tokens[i];
            var op = tokens[i + 1];
            var value = tokens[i + 2];
            i += 3;
            if (first.Quoted && op.Is("in") && value.Is("parents"))
            {
                var id = first.Text;
                return x => x.Parents != null && x.Parents.Any(p => p.Id == id);
            }
            if (first.Quoted || op.Quoted || (op.Text != "=" && op.Text != "!=")) throw Invalid(q);
            var equal = op.Text == "=";
            Func<File, bool> test;
            switch (first.Text)
            {
                case "title":
                    if (!value.Quoted) throw Invalid(q);
                    test = x => x.Title == value.Text;
                    break;
                case "mimeType":
                    if (!value.Quoted) throw Invalid(q);
                    test = x => x.MimeType == value.Text;
                    break;
                case "trashed":
                    if (!value.Is("true") && !value.Is("false")) throw Invalid(q);
                    var trashed = value.Is("true");
                    test = x => (x.Labels != null && x.Labels.Trashed == true) == trashed;
                    break;
                default:
                    throw Invalid(q);
            }
            return x => test(x) == equal;
        }

        private static List<Token> Tokenize(string q)
        {
            var tokens = new List<Token>();
            var i = 0;
            while (i < q.Length)
            {
                var c = q[i];
                if (char.IsWhiteSpace(c))
                {
                    i++;
                }
                else if (c == '\'')
                {
                    var text = new StringBuilder();
                    i++;
                    while (true)
                    {
                        if (i >= q.Length) throw Invalid(q);
                        if (q[i] == '\\' && i + 1 < q.Length) { text.Append(q[i + 1]); i += 2; }
                        else if (q[i] == '\'') { i++; break; }
                        else { text.Append(q[i]); i++; }
                    }
                    tokens.Add(new Token { Quoted = true, Text = text.ToString() });
                }
                else if (c == '=')
                {
                    tokens.Add(new Token { Text = "=" });
                    i++;
                }
                else if (c == '!' && i + 1 < q.Length && q[i + 1] == '=')
                {
                    tokens.Add(new Token { Text = "!=" });
                    i += 2;
                }
                else if (char.IsLetterOrDigit(c))
                {
                    var start = i;
                    while (i < q.Length && char.IsLetterOrDigit(q[i])) i++;
                    tokens.Add(new Token { Text = q.Substring(start, i - start) });
                }
                else
                {
                    throw Invalid(q);
                }
            }
            return tokens;
        }

        private static GoogleApiRequestException Invalid(string q)
        {
            return new GoogleApiRequestException(HttpStatusCode.BadRequest, "Invalid Value: q = " + q);
        }
    }
}
