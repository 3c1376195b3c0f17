/*
 * Registers a keyed singleton IFreeSql for MySQL under ImageCacheConnection. It is built on first
 * resolve from ImageCache:ConnectionString, which is read at registration.
 */
using FreeSql;
using MAX.Plugins;
using Microsoft.Extensions.DependencyInjection;

namespace Store.ImageCache;

public sealed class ImageCachePlugin : PluginBase
{
    public override string Id => "ImageCache";

    protected override void RegisterServices(IServiceCollection services)
    {
        var connection = RequireConfiguration("ImageCache:ConnectionString");

        services.AddKeyedSingleton<IFreeSql>(
            "ImageCacheConnection",
            (_, _) => new FreeSqlBuilder()
                .UseConnectionString(DataType.MySql, connection)
                .UseAdoConnectionPool(true)
                .Build());
    }
}
