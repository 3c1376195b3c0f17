/*
 * Stores and looks up platform URLs for images keyed by a source-URL MD5 and a platform byte. Rows
 * are spread across tables chosen by the first character of the MD5. Every public entry point
 * normalizes MD5s first (trim, lowercase, 32 hex digits), so the shard character is one of 0-9 or
 * a-f, giving tables images_0 through images_f. Lookups group MD5s by shard and query each table
 * once. AddOrUpdate reads the row for the MD5 and platform, then updates it or inserts a new one.
 */
using FreeSql;
using MAX.Core.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Store.ImageCache.Dtos;
using Store.ImageCache.Entities;
using Store.ImageCache.Mapper;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Store.ImageCache.Services;

public class ImageCacheService : ISingletonDependency
{
    private const int Md5Length = 32;
    private const int PlatformUrlMaxLength = 1000;

    private readonly IFreeSql _freeSql;
    private readonly ImageCacheMapper mapper = new();

    public ImageCacheService([FromKeyedServices("ImageCacheConnection")] IFreeSql freeSql)
    {
        _freeSql = freeSql ?? throw new ArgumentNullException(nameof(freeSql));
    }

    public ImageCacheDto? GetByMd5(string sourceUrlMd5, byte? platform = null)
    {
        // With no platform, several rows can share the MD5 and only the first one the queries
        // return is kept; no match yields null.
        return GetByMd5sInternal([NormalizeMd5(sourceUrlMd5)], platform).FirstOrDefault();
    }

    public List<ImageCacheDto> GetByMd5s(IEnumerable<string> sourceUrlMd5s, byte? platform = null)
    {
        return GetByMd5sInternal(NormalizeMd5s(sourceUrlMd5s), platform);
    }

    public bool AddOrUpdate(string sourceUrlMd5, byte platform, string platformUrl)
    {
        var md5 = NormalizeMd5(sourceUrlMd5);
        ValidatePlatformUrl(platformUrl);
        // The table follows the first character of the MD5, so "A3F0..." is normalized to
        // "a3f0..." and lands in images_a.
        var tableName = GetTableName(md5[0]);

        var existing = _freeSql.Select<ImageCacheEntity>()
            .AsTable((_, _) => tableName)
            .Where(a => a.source_url_md5 == md5 && a.platform == platform)
            .First();

        var now = DateTime.Now;

        if (existing != null)
        {
            var affrows = _freeSql.Update<ImageCacheEntity>()
                .AsTable(tableName)
                .Set(a => a.platform_url, platformUrl)
                .Set(a => a.update_time, now)
                .Where(a => a.source_url_md5 == md5 && a.platform == platform)
                .ExecuteAffrows();

            // True when at least one row changed; every row matching the MD5 and platform gets the
            // new URL.
            return affrows > 0;
        }

        var entity = new ImageCacheEntity
        {
            id = 0,
            source_url_md5 = md5,
            platform = platform,
            platform_url = platformUrl,
            create_time = now,
            update_time = now
        };

        // ExecuteIdentity returns the new auto-increment id, so a positive id marks a successful
        // insert.
        entity.id = _freeSql.Insert(entity)
            .AsTable(tableName)
            .ExecuteIdentity();

        return entity.id > 0;
    }

    private List<ImageCacheDto> GetByMd5sInternal(List<string> md5s, byte? platform)
    {
        var records = new List<ImageCacheDto>();
        // An empty list returns at once without touching the database.
        if (md5s.Count == 0)
        {
            return records;
        }

        // Each shard table is queried once with all of its MD5s. For example, a1..., a9... and
        // 3c... give one query on images_a for two values and one query on images_3.
        foreach (var shardGroup in md5s.GroupBy(a => a[0]))
        {
            var tableName = GetTableName(shardGroup.Key);
            var md5sInTable = shardGroup.ToList();

            var query = _freeSql.Select<ImageCacheEntity>()
                .AsTable((_, _) => tableName)
                .Where(a => md5sInTable.Contains(a.source_url_md5));

            if (platform.HasValue)
            {
                var platformValue = platform.Value;
                query = query.Where(a => a.platform == platformValue);
            }

            records.AddRange(query.ToList().Select(mapper.ToDto));
        }

        return records;
    }

    private List<string> NormalizeMd5s(IEnumerable<string> sourceUrlMd5s)
    {
        if (sourceUrlMd5s == null)
        {
            throw new ArgumentNullException(nameof(sourceUrlMd5s));
        }

        var normalized = new List<string>();
        foreach (var md5 in sourceUrlMd5s)
        {
            var md5Value = NormalizeMd5(md5);
            // Duplicates are dropped after normalization, so ABC... and abc... count once, and
            // first-seen order is kept. One invalid entry throws for the whole batch.
            if (!normalized.Contains(md5Value))
            {
                normalized.Add(md5Value);
            }
        }

        return normalized;
    }

    private string NormalizeMd5(string sourceUrlMd5)
    {
        if (string.IsNullOrWhiteSpace(sourceUrlMd5))
        {
            throw new ArgumentException("MD5 不能为空", nameof(sourceUrlMd5));
        }

        var normalized = sourceUrlMd5.Trim().ToLowerInvariant();
        // Length is checked after trimming, so surrounding spaces are accepted, but any inner
        // character outside 0-9 and a-f is rejected.
        if (normalized.Length != Md5Length || normalized.Any(a => !Uri.IsHexDigit(a)))
        {
            throw new ArgumentException("MD5 必须是 32 位十六进制字符串", nameof(sourceUrlMd5));
        }

        return normalized;
    }

    private string GetTableName(char shard)
    {
        return "images_" + shard;
    }

    private void ValidatePlatformUrl(string platformUrl)
    {
        if (string.IsNullOrWhiteSpace(platformUrl))
        {
            throw new ArgumentException("平台图片 URL 不能为空", nameof(platformUrl));
        }

        // The limit matches the platform_url column length of 1000.
        if (platformUrl.Length > PlatformUrlMaxLength)
        {
            throw new ArgumentException($"平台图片 URL 长度不能超过 {PlatformUrlMaxLength}", nameof(platformUrl));
        }
    }
}
