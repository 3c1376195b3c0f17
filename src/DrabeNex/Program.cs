/*
 * Builds the web host: controllers, an OpenAPI document with two transformers, and services from
 * every concrete PluginBase subclass in this assembly, then maps the document and the controllers
 * and runs.
 */
using MAX.Plugins;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.OpenApi.Generated;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Linq;

var builder = WebApplication.CreateBuilder(args);

// An empty body reaches the actions as null, so they answer it themselves.
builder.Services.AddControllers(options => options.AllowEmptyInputInBodyModelBinding = true);
builder.Services.AddOpenApi(options =>
{
    options.AddOperationTransformer<ActionOperationTransformer>();
    options.AddSchemaTransformer<SchemaDocumentationTransformer>();
});

// Only this assembly is scanned, and each plugin needs a public parameterless constructor for
// Activator.CreateInstance.
var plugins = typeof(Program).Assembly.GetTypes().Where(a => a.IsSubclassOf(typeof(PluginBase)) && !a.IsAbstract);
foreach (var plugin in plugins)
{
    ((PluginBase)Activator.CreateInstance(plugin)).Configure(builder.Services, builder.Configuration);
}

var app = builder.Build();
app.MapOpenApi();
app.MapControllers();
app.Run();
