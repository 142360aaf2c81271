/*
 * Parses text made of quoted keys and values with nested braces into a tree of case-insensitive
 * dictionaries. A tokenizer yields braces and unescaped quoted strings. The parser pairs
 * consecutive strings as key and value, turns a key followed by an opening brace into a nested
 * object, and keeps the object currently being filled on a stack.
 */
namespace SelbeTia.Collector.Core;

public sealed class ValveKeyValueObject : Dictionary<string, object?>
{
    public ValveKeyValueObject()
        : base(StringComparer.OrdinalIgnoreCase)
    {
    }

    /// <summary>
    /// Returns null when the key is missing or holds a nested object instead of a string.
    /// </summary>
    public string? GetString(string key) =>
        this.TryGetValue(key, out var value) ? value as string : null;

    public ValveKeyValueObject? GetObject(string key) =>
        this.TryGetValue(key, out var value) ? value as ValveKeyValueObject : null;
}

public static class ValveKeyValueParser
{
    public static ValveKeyValueObject Parse(string content)
    {
        var root = new ValveKeyValueObject();
        // The top of the stack is the object that receives new entries, and the root stays at the
        // bottom.
        var stack = new Stack<ValveKeyValueObject>();
        stack.Push(root);
        string? pendingKey = null;

        foreach (var token in Tokenize(content))
        {
            if (token == "{")
            {
                // A brace with no pending key is ignored, so its contents go into the current
                // object.
                if (pendingKey is not null)
                {
                    var child = new ValveKeyValueObject();
                    stack.Peek()[pendingKey] = child;
                    stack.Push(child);
                    pendingKey = null;
                }

                continue;
            }

            if (token == "}")
            {
                // An unmatched closing brace never pops the root, and it also discards any key
                // still waiting for a value.
                if (stack.Count > 1)
                {
                    stack.Pop();
                }

                pendingKey = null;
                continue;
            }

            // Strings alternate between key and value: for example the tokens a, 1, b, { give a =
            // "1" and a new child object under b. A repeated key overwrites the earlier entry.
            if (pendingKey is null)
            {
                pendingKey = token;
            }
            else
            {
                stack.Peek()[pendingKey] = token;
                pendingKey = null;
            }
        }

        return root;
    }

    private static IEnumerable<string> Tokenize(string content)
    {
        for (var index = 0; index < content.Length; index++)
        {
            var character = content[index];
            // Whitespace outside quotes only separates tokens; any unquoted character other than a
            // brace is skipped as well.
            if (char.IsWhiteSpace(character))
            {
                continue;
            }

            switch (character)
            {
                case '{':
                case '}':
                    yield return character.ToString();
                    break;
                case '"':
                {
                    var end = index + 1;
                    while (end < content.Length && content[end] != '"')
                    {
                        // A backslash escapes the character after it, so an escaped quote does not
                        // end the string and an escaped backslash before a quote does.
                        end += content[end] == '\\' ? 2 : 1;
                    }

                    // An unterminated string ends tokenizing, so everything from that quote on is
                    // dropped; a trailing backslash can push end past the length, and this check
                    // covers that case too.
                    if (end >= content.Length)
                    {
                        yield break;
                    }

                    // Escaped quotes are restored before escaped backslashes; inside the string a
                    // backslash before a quote is always an escaping one.
                    yield return content[(index + 1)..end]
                        .Replace("\\\"", "\"", StringComparison.Ordinal)
                        .Replace("\\\\", "\\", StringComparison.Ordinal);
                    // Continues after the closing quote, because the loop increment steps past it.
                    index = end;
                    break;
                }
            }
        }
    }
}
