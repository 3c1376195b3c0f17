// Stand-in for the MAX framework's marker interface, which no package registry serves.

namespace MAX.Core.DependencyInjection;

/// <summary>
/// Marks a class that PluginBase registers as a singleton of its own type.
/// </summary>
public interface ISingletonDependency
{
}
