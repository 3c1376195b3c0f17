/*
 * Exposes POST actions that read and write the image cache through ImageCacheService. One returns
 * cached platform URLs for a batch of MD5s. The other stores URLs item by item and reports any
 * failed items as a single exception after the loop.
 */
using Store.Framework.Base;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Store.ImageCache.Dtos;
using Store.ImageCache.Services;
using MAX.Framework.Dtos;
using System;
using System.Collections.Generic;

namespace DrabeNex.Controllers
{
    [Route("[controller]/[action]")]
    public class ImageCacheController : AppControllerBase
    {
        private readonly ImageCacheService _imageCacheService;
        private readonly ILogger<ImageCacheController> _logger;

        public ImageCacheController(ImageCacheService imageCacheService, ILogger<ImageCacheController> logger)
        {
            _imageCacheService = imageCacheService ?? throw new ArgumentNullException(nameof(imageCacheService));
            _logger = logger;
        }

        [HttpPost]
        public List<ImageCacheDto> GetImageCache(ImageCacheBatchQueryRequest request)
        {
            var records = new List<ImageCacheDto>();
            // A missing body or MD5 list yields an empty list rather than an error, but a
            // malformed MD5 inside the list still throws from the service.
            if (request != null && request.Md5s != null)
            {
                records = _imageCacheService.GetByMd5s(request.Md5s, request.Platform);
            }

            return records;
        }

        [HttpPost]
        public ApiResult<List<string>> AddOrUpdate(ImageCacheUpdateUrlRequest[] requests)
        {
            if (requests == null || requests.Length == 0)
            {
                throw new ArgumentException("参数不能为空");
            }

            var failed = new List<string>();
            // Each item is written on its own, so items before a null entry or a failed one stay
            // stored even when the call ends by throwing.
            foreach (var request in requests)
            {
                if (request == null)
                {
                    throw new ArgumentException("图片参数不能包含空项");
                }

                // A false result and a thrown exception are handled alike: the MD5 is collected
                // and the loop goes on to the next item. Only exceptions are logged.
                try
                {
                    if (!_imageCacheService.AddOrUpdate(request.Md5, request.Platform, request.PlatformUrl))
                    {
                        failed.Add(request.Md5);
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "AddOrUpdate 失败, Md5={Md5}", request.Md5);
                    failed.Add(request.Md5);
                }
            }

            if (failed.Count > 0) throw new ArgumentException("部分图片失败");
            return (ApiResult<List<string>>)ApiResult.Ok();
        }

        public class ImageCacheBatchQueryRequest
        {
            public List<string> Md5s { get; set; }

            public byte? Platform { get; set; }
        }

        public class ImageCacheUpdateUrlRequest
        {
            public string Md5 { get; set; }

            public byte Platform { get; set; }

            public string PlatformUrl { get; set; }
        }
    }
}
