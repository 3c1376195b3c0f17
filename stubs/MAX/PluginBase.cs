// Stand-in for the MAX framework's plugin base, which no package registry serves.

using MAX.Core.DependencyInjection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Linq;

namespace MAX.Plugins;

public abstract class PluginBase
{
    private IConfiguration _configuration;

    public abstract string Id { get; }

    protected abstract void RegisterServices(IServiceCollection services);

    /// <summary>
    /// Runs RegisterServices, then registers each ISingletonDependency class of the plugin's
    /// assembly as a singleton of its own type.
    /// </summary>
    public void Configure(IServiceCollection services, IConfiguration configuration)
    {
        _configuration = configuration;
        RegisterServices(services);

        var singletons = GetType().Assembly.GetTypes()
            .Where(a => a.IsClass && !a.IsAbstract && typeof(ISingletonDependency).IsAssignableFrom(a));
        foreach (var type in singletons)
        {
            services.AddSingleton(type);
        }
    }

    protected string RequireConfiguration(string key)
    {
        var value = _configuration[key];
        if (string.IsNullOrEmpty(value))
        {
            throw new InvalidOperationException($"Plugin {Id} needs the setting {key}.");
        }

        return value;
    }
}
