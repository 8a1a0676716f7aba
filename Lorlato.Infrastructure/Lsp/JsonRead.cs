/*
 * Reads members of a JsonElement without throwing when a member is missing or of the wrong kind:
 * the result is an empty sequence, a default element, an empty string, the fallback number or
 * false. Prop returns default(JsonElement), whose kind is Undefined, so calls can be chained
 * through members that are absent.
 */
using System.Text.Json;

namespace Lorlato.Infrastructure.Lsp;

/// <summary>Lenient readers for the JSON that servers and adapters send: a missing member reads as empty.</summary>
internal static class JsonRead
{
    public static IEnumerable<JsonElement> Items(JsonElement element)
        => element.ValueKind == JsonValueKind.Array ? element.EnumerateArray() : [];

    public static JsonElement Prop(JsonElement element, string name)
        => element.ValueKind == JsonValueKind.Object && element.TryGetProperty(name, out var value) ? value : default;

    public static string Str(JsonElement element, string name)
        => Prop(element, name) is { ValueKind: JsonValueKind.String } value ? value.GetString()! : string.Empty;

    public static int Int(JsonElement element, string name, int fallback = 0)
        => Prop(element, name) is { ValueKind: JsonValueKind.Number } value ? value.GetInt32() : fallback;

    public static bool Bool(JsonElement element, string name) => Prop(element, name).ValueKind == JsonValueKind.True;
}
