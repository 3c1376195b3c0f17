/*
 * Copies platform, MD5 and URL from an entity into a DTO, dropping the id and timestamps.
 */
using Store.ImageCache.Dtos;
using Store.ImageCache.Entities;

namespace Store.ImageCache.Mapper;

public class ImageCacheMapper
{
    public ImageCacheDto ToDto(ImageCacheEntity entity)
    {
        return new ImageCacheDto
        {
            platform = entity.platform,
            md5 = entity.source_url_md5,
            platform_url = entity.platform_url
        };
    }
}
