/*
 * Turns documentation example text into a JsonNode. Null stays null, valid JSON is parsed as it
 * is, and anything else is retried as a JSON string.
 */
namespace Microsoft.AspNetCore.OpenApi.Generated
{
    #pragma warning disable
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.AspNetCore.OpenApi.SourceGenerators, Version=10.0.10.0, Culture=neutral, PublicKeyToken=adb9793829ddae60", "10.0.10.0")]
    internal static class JsonNodeExtensions
    {
        public static global::System.Text.Json.Nodes.JsonNode? Parse(this string? json)
        {
            if (json is null)
            {
                return null;
            }
            try
            {
                return global::System.Text.Json.Nodes.JsonNode.Parse(json);
            }
            catch (global::System.Text.Json.JsonException)
            {
                // Try wrapping plain text into a valid JSON string
                try
                {
                    // Quotes are escaped and the text is wrapped, so hello becomes the string node
                    // "hello", while 42 was already parsed as a number above. Text with a raw
                    // newline, or with a backslash that does not form a valid escape, still fails
                    // and gives null.
                    return global::System.Text.Json.Nodes.JsonNode.Parse($"\"{json.Replace("\"", "\\\"")}\"");
                }
                catch (global::System.Text.Json.JsonException)
                {
                    return null; // If it's not valid JSON, return null
                }
            }
        }
    }
}
