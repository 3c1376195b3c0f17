/*
 * Result row for one image: platform code, source MD5, stored URL.
 */
namespace Store.ImageCache.Dtos;
public class ImageCacheDto
{
    public byte platform { get; set; }
    public string md5 { get; set; }
    public string platform_url { get; set; }
}
