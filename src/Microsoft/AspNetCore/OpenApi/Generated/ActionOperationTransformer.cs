/*
 * Fills an OpenAPI operation with text from XmlDocCache in two passes. The first pass looks up the
 * action method by its normalized documentation id. It copies the summary, description or remarks,
 * return text, parameter notes and per-status response notes onto the operation. The second pass
 * walks parameters bound from properties of a container type and looks up each property's docs. It
 * writes their description and first example to the matching parameter or to the request body.
 * Examples go through JsonNodeExtensions.Parse, and parameters are edited through
 * UnwrapOpenApiParameter.
 */
namespace Microsoft.AspNetCore.OpenApi.Generated
{
    #pragma warning disable
    using System.Linq;

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.AspNetCore.OpenApi.SourceGenerators, Version=10.0.10.0, Culture=neutral, PublicKeyToken=adb9793829ddae60", "10.0.10.0")]
    internal class ActionOperationTransformer : global::Microsoft.AspNetCore.OpenApi.IOpenApiOperationTransformer
    {
        public global::System.Threading.Tasks.Task TransformAsync(global::Microsoft.OpenApi.OpenApiOperation operation, global::Microsoft.AspNetCore.OpenApi.OpenApiOperationTransformerContext context, global::System.Threading.CancellationToken cancellationToken)
        {
            global::System.Type? declaringType = default;
            string? methodName = default;
            // Controller actions carry their MethodInfo on the descriptor. Other endpoints search
            // their metadata, where SingleOrDefault throws if more than one MethodInfo is present
            // and yields null if there is none.
            var method = context.Description.ActionDescriptor is global::Microsoft.AspNetCore.Mvc.Controllers.ControllerActionDescriptor controllerActionDescriptor ? controllerActionDescriptor.MethodInfo : context.Description.ActionDescriptor.EndpointMetadata.OfType<global::System.Reflection.MethodInfo>().SingleOrDefault();
            // Without a method neither pass runs, including the property pass below, so the
            // operation is left unchanged.
            if (method is null)
            {
                return global::System.Threading.Tasks.Task.CompletedTask;
            }
            // Look up by mangled name
            if (global::XmlDocCache.Cache.TryGetValue(global::XmlDocIdentifiers.NormalizeDocId(global::XmlDocIdentifiers.CreateDocumentationId(method)), out var docs))
            {
                // Each documented part replaces an operation field only when the docs supply it,
                // so missing parts keep whatever the operation already had.
                if (docs.Summary is { } summary)
                {
                    operation.Summary = summary;
                }
                if (docs.Description is { } description)
                {
                    operation.Description = description;
                }
                // Remarks are applied after the description, so when both exist the operation ends
                // up with the remarks.
                if (docs.Remarks is { } remarks)
                {
                    operation.Description = remarks;
                }
                if (docs.Returns is { } returns)
                {
                    // Return text has no status code, so it is placed only when the operation has
                    // exactly one response. With two or more responses it is dropped.
                    if (operation.Responses is { Count: 1 })
                    {
                        operation.Responses.First().Value.Description = returns;
                    }
                }
                if (docs?.Parameters is { Count: > 0 })
                {
                    foreach (var parameterComment in docs.Parameters)
                    {
                        var info = method.GetParameters().SingleOrDefault(info => info.Name == parameterComment.Name);
                        var parameter = operation.Parameters?.SingleOrDefault(parameter => parameter.Name == parameterComment.Name);
                        // A documented name that matches an operation parameter goes onto that
                        // parameter, and continue skips the body branch. A name with no parameter
                        // match is treated as describing the request body.
                        if (parameter is not null)
                        {
                            var source = UnwrapOpenApiParameter(parameter);
                            source.Description = parameterComment.Description;
                            if (parameterComment.Example is { } example)
                            {
                                source.Example = global::Microsoft.AspNetCore.OpenApi.Generated.JsonNodeExtensions.Parse(example);
                            }
                            source.Deprecated = parameterComment.Deprecated;
                            continue;
                        }
                        // Every unmatched parameter comment writes the body description, so with
                        // several of them the last one wins. Its example is set on every content
                        // type of the body.
                        if (operation.RequestBody is { } requestBody)
                        {
                            requestBody.Description = parameterComment.Description;
                            if (parameterComment.Example is { } example)
                            {
                                if (requestBody?.Content?.Values is { } values)
                                {
                                    foreach (var item in values)
                                    {
                                        item.Example = global::Microsoft.AspNetCore.OpenApi.Generated.JsonNodeExtensions.Parse(example);
                                    }
                                }
                            }
                        }
                    }
                }
                // Response notes are matched by status code key, so a doc entry with code "404"
                // updates only the 404 response. SingleOrDefault throws if the docs list the same
                // code twice.
                if (docs?.Responses is { Count: > 0 } && operation.Responses is { Count: > 0 } responseTypes)
                {
                    foreach (var response in responseTypes)
                    {
                        if (docs.Responses.SingleOrDefault(xmlResponse => xmlResponse.Code == response.Key) is { } xmlResponse)
                        {
                            response.Value.Description = xmlResponse.Description;
                        }
                    }
                }
            }
            // Covers parameters bound from a property of a complex type, whose docs are stored
            // under the property's id rather than the method's. This pass runs whether or not the
            // method itself had docs.
            foreach (var description in context.Description.ParameterDescriptions)
            {
                if (description.ModelMetadata is { MetadataKind: global::Microsoft.AspNetCore.Mvc.ModelBinding.Metadata.ModelMetadataKind.Property } modelMeta)
                    if (modelMeta.ContainerType is { } _declaringType)
                        if (modelMeta.PropertyName is { } _methodName)
                        {
                            declaringType = _declaringType;
                            methodName = _methodName;
                            var prop = global::XmlDocIdentifiers.CreateDocumentationId(declaringType, methodName);
                            if (global::XmlDocCache.Cache.TryGetValue(global::XmlDocIdentifiers.NormalizeDocId(prop), out var paramDocs))
                            {
                                // Operation parameters are matched by the metadata's name; no
                                // match means the property belongs to the request body.
                                var parameter = operation.Parameters?.SingleOrDefault(p => p.Name == modelMeta.Name);
                                // Summary and value are joined by a newline when both are set;
                                // otherwise whichever one is set is used. For example, summary
                                // "Page size" and value "Max 50" give "Page size\nMax 50".
                                string? paramDescription = paramDocs.Summary;
                                if (!string.IsNullOrEmpty(paramDescription) && !string.IsNullOrEmpty(paramDocs.Value))
                                {
                                    paramDescription += "\n" + paramDocs.Value;
                                }
                                else if (string.IsNullOrEmpty(paramDescription))
                                {
                                    paramDescription = paramDocs.Value;
                                }
                                if (parameter == null)
                                {
                                    // Request body params
                                    if (operation.RequestBody != null)
                                    {
                                        operation.RequestBody.Description = paramDescription;
                                        var example = paramDocs.Examples?.FirstOrDefault();
                                        if (example != null)
                                        {
                                            var contents = operation.RequestBody.Content?.Values;
                                            if (contents == null)
                                            {
                                                // A body without content keeps the description just
                                                // set and moves on to the next parameter
                                                // description, skipping the example.
                                                continue;
                                            }
                                            var value = global::Microsoft.AspNetCore.OpenApi.Generated.JsonNodeExtensions.Parse(example);
                                            foreach (var item in contents)
                                            {
                                                item.Example = value;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    var source = UnwrapOpenApiParameter(parameter);
                                    if (source != null)
                                    {
                                        source.Description = paramDescription;
                                        var example = paramDocs.Examples?.FirstOrDefault();
                                        if (example != null)
                                        {
                                            source.Example = global::Microsoft.AspNetCore.OpenApi.Generated.JsonNodeExtensions.Parse(example);
                                        }
                                    }
                                }
                            }
                        }
            }
            return global::System.Threading.Tasks.Task.CompletedTask;
        }
        /// <summary>
        /// Returns the concrete parameter so that edits land on it. For a reference this is the
        /// resolved target, so every operation sharing that reference sees the change; otherwise it
        /// is the parameter itself. Any other kind throws InvalidOperationException.
        /// </summary>
        private static global::Microsoft.OpenApi.OpenApiParameter UnwrapOpenApiParameter(global::Microsoft.OpenApi.IOpenApiParameter sourceParameter)
        {
            if (sourceParameter is global::Microsoft.OpenApi.OpenApiParameterReference { Target: global::Microsoft.OpenApi.OpenApiParameter parameter })
            {
                return parameter;
            }
            if (sourceParameter is global::Microsoft.OpenApi.OpenApiParameter parameterSource)
            {
                return parameterSource;
            }
            throw new global::System.InvalidOperationException("The input schema must be an OpenApiParameter or OpenApiParameterReference.");
        }
    }
}
