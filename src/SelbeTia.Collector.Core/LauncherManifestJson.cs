/*
 * Searches a JSON tree breadth-first for a string property whose name matches any of the given
 * names, ignoring case, and whose value is not blank, then returns that value or null. Because the
 * search is breadth-first, a match near the root beats a deeper one, and within one object the
 * first matching property wins. Blank matches are passed over, and the search goes on into the
 * remaining containers.
 */
using System.Text.Json;

namespace SelbeTia.Collector.Core;

internal static class LauncherManifestJson
{
    public static string? TryGetString(JsonElement root, params string[] propertyNames)
    {
        var queue = new Queue<JsonElement>();
        queue.Enqueue(root);

        while (queue.Count > 0)
        {
            var current = queue.Dequeue();
            switch (current.ValueKind)
            {
                case JsonValueKind.Object:
                    foreach (var property in current.EnumerateObject())
                    {
                        // A matching name with a blank value does not end the search, so a later
                        // or deeper non-blank match can still be returned.
                        if (property.Value.ValueKind == JsonValueKind.String &&
                            propertyNames.Contains(property.Name, StringComparer.OrdinalIgnoreCase) &&
                            !string.IsNullOrWhiteSpace(property.Value.GetString()))
                        {
                            return property.Value.GetString();
                        }

                        if (property.Value.ValueKind is JsonValueKind.Object or JsonValueKind.Array)
                        {
                            queue.Enqueue(property.Value);
                        }
                    }

                    break;

                case JsonValueKind.Array:
                    // Arrays only pass nested objects and arrays to the queue; strings directly
                    // inside an array have no property name, so they can never match.
                    foreach (var item in current.EnumerateArray())
                    {
                        if (item.ValueKind is JsonValueKind.Object or JsonValueKind.Array)
                        {
                            queue.Enqueue(item);
                        }
                    }

                    break;
            }
        }

        return null;
    }
}
