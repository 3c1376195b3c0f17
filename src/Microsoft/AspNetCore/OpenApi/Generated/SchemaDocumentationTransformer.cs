/*
 * Applies XmlDocCache text to a JSON schema: first the docs of the schema's type, then the
 * property's docs when the schema describes a property. Property docs run second and so replace
 * the type's description and example. The exception is a schema with a non-empty x-schema-id,
 * which is left as the type describes it while the property docs go into x-ref-description and
 * x-ref-example metadata.
 */
namespace Microsoft.AspNetCore.OpenApi.Generated
{
    #pragma warning disable
    using System.Linq;

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.AspNetCore.OpenApi.SourceGenerators, Version=10.0.10.0, Culture=neutral, PublicKeyToken=adb9793829ddae60", "10.0.10.0")]
    internal class SchemaDocumentationTransformer : global::Microsoft.AspNetCore.OpenApi.IOpenApiSchemaTransformer
    {
        public global::System.Threading.Tasks.Task TransformAsync(global::Microsoft.OpenApi.OpenApiSchema schema, global::Microsoft.AspNetCore.OpenApi.OpenApiSchemaTransformerContext context, global::System.Threading.CancellationToken cancellationToken)
        {
            if (global::XmlDocCache.Cache.TryGetValue(global::XmlDocIdentifiers.NormalizeDocId(global::XmlDocIdentifiers.CreateDocumentationId(context.JsonTypeInfo.Type)), out var docs))
            {
                // The type summary is assigned even when it is null, which clears any earlier
                // description.
                schema.Description = docs.Summary;
                if (docs.Examples?.FirstOrDefault() is { } example)
                {
                    schema.Example = global::Microsoft.AspNetCore.OpenApi.Generated.JsonNodeExtensions.Parse(example);
                }
            }
            if (context.JsonPropertyInfo is { AttributeProvider: global::System.Reflection.PropertyInfo propertyInfo })
            {
                if (global::XmlDocCache.Cache.TryGetValue(global::XmlDocIdentifiers.NormalizeDocId(global::XmlDocIdentifiers.CreateDocumentationId(propertyInfo)), out var propDocs))
                {
                    // Joined as for parameters: when both are set the result is the summary, a
                    // newline, then the value; otherwise whichever one is set.
                    string? description = propDocs.Summary;
                    if (!string.IsNullOrEmpty(description) && !string.IsNullOrEmpty(propDocs.Value))
                    {
                        description += "\n" + propDocs.Value;
                    }
                    else if (string.IsNullOrEmpty(description))
                    {
                        description = propDocs.Value;
                    }
                    // In the else branch Metadata cannot be null because TryGetValue had to
                    // succeed, which is why the null-forgiving access below holds.
                    if (!(schema.Metadata?.TryGetValue("x-schema-id", out var schemaId) == true && !string.IsNullOrEmpty(schemaId as string)))
                    {
                        schema.Description = description;
                        if (propDocs.Examples?.FirstOrDefault() is { } example)
                        {
                            schema.Example = global::Microsoft.AspNetCore.OpenApi.Generated.JsonNodeExtensions.Parse(example);
                        }
                    }
                    else
                    {
                        // An empty description leaves any existing x-ref-description untouched.
                        if (!string.IsNullOrEmpty(description))
                        {
                            schema.Metadata!["x-ref-description"] = description;
                        }
                        if (propDocs.Examples?.FirstOrDefault() is { } example)
                        {
                            schema.Metadata!["x-ref-example"] = global::Microsoft.AspNetCore.OpenApi.Generated.JsonNodeExtensions.Parse(example);
                        }
                    }
                }
            }
            return global::System.Threading.Tasks.Task.CompletedTask;
        }
    }
}
