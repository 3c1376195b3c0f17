/*
 * Drives the ImageCache endpoints over HTTP through WebApplicationFactory. Tests write rows with
 * AddOrUpdate and read them back with GetImageCache. They check updates keyed by hash and
 * platform, the platform filter, hash normalization, failure status codes and the generated
 * OpenAPI document. The helpers post anonymous objects, whose property names become the JSON keys,
 * and parse replies into ImageCacheDto lists.
 */
using Microsoft.AspNetCore.Mvc.Testing;
using Store.ImageCache.Dtos;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;

namespace Backend.Tests;

// Runs the real app against the MariaDB that setup-db.sh prepares; each test writes fresh hashes.
public class ImageCacheTests : IClassFixture<WebApplicationFactory<Program>>
{
    private readonly HttpClient _client;

    public ImageCacheTests(WebApplicationFactory<Program> factory)
    {
        // xUnit shares one factory across the class through IClassFixture, so the app starts once
        // while each test instance gets its own client.
        _client = factory.CreateClient();
    }

    private static string NewMd5(char shard = '0')
    {
        // Gives a fresh 32-digit hex hash: the shard character plus the last 31 digits of a new
        // GUID. Because it is unique per call, rows left by earlier runs never match.
        return shard + Guid.NewGuid().ToString("N")[1..];
    }

    private Task<HttpResponseMessage> AddOrUpdate(params object[] items)
    {
        return _client.PostAsJsonAsync("/ImageCache/AddOrUpdate", items);
    }

    private static object Item(string md5, byte platform, string platformUrl)
    {
        return new { md5, platform, platformUrl };
    }

    private async Task<List<ImageCacheDto>> Get(byte? platform, params string[] md5s)
    {
        // A null platform is sent as JSON null, which these tests use to mean no filter.
        var response = await _client.PostAsJsonAsync("/ImageCache/GetImageCache", new { md5s, platform });
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<List<ImageCacheDto>>();
    }

    [Fact]
    public async Task AddOrUpdate_then_GetImageCache_gives_back_what_was_written()
    {
        var first = NewMd5('3');
        var second = NewMd5('e');

        var response = await AddOrUpdate(Item(first, 1, "https://cdn.test/1.png"), Item(second, 2, "https://cdn.test/2.png"));

        response.EnsureSuccessStatusCode();
        var body = await response.Content.ReadFromJsonAsync<JsonElement>();
        Assert.True(body.GetProperty("success").GetBoolean());
        // Sorting by md5 makes the check independent of the reply order. The '3…' hash sorts
        // before the 'e…' one, so first is rows[0].
        var rows = (await Get(null, first, second)).OrderBy(a => a.md5).ToList();
        Assert.Equal(2, rows.Count);
        Assert.Equal((first, (byte)1, "https://cdn.test/1.png"), (rows[0].md5, rows[0].platform, rows[0].platform_url));
        Assert.Equal((second, (byte)2, "https://cdn.test/2.png"), (rows[1].md5, rows[1].platform, rows[1].platform_url));
    }

    [Fact]
    public async Task OpenApi_document_lists_the_endpoints_with_the_code_comments()
    {
        var document = await _client.GetFromJsonAsync<JsonElement>("/openapi/v1.json");

        var paths = document.GetProperty("paths");
        Assert.True(paths.TryGetProperty("/ImageCache/AddOrUpdate", out _));
        Assert.True(paths.TryGetProperty("/ImageCache/GetImageCache", out _));
        var dto = document.GetProperty("components").GetProperty("schemas").GetProperty("ImageCacheDto");
        // The text is compared word for word, so the test must change whenever the documented text
        // does.
        Assert.Equal(
            "The outward shape of one record: the hash comes back as md5, and id and timestamps are left out.",
            dto.GetProperty("description").GetString());
    }

    [Fact]
    public async Task An_existing_hash_and_platform_is_updated_in_place()
    {
        var md5 = NewMd5('7');

        (await AddOrUpdate(Item(md5, 1, "https://cdn.test/old.png"))).EnsureSuccessStatusCode();
        (await AddOrUpdate(Item(md5, 1, "https://cdn.test/new.png"))).EnsureSuccessStatusCode();

        // Two writes with the same hash and platform must leave a single row carrying the second
        // URL.
        var row = Assert.Single(await Get(null, md5));
        Assert.Equal("https://cdn.test/new.png", row.platform_url);
    }

    [Fact]
    public async Task Platform_filter_returns_only_that_platform()
    {
        var md5 = NewMd5('b');
        (await AddOrUpdate(Item(md5, 1, "https://cdn.test/p1.png"), Item(md5, 2, "https://cdn.test/p2.png"))).EnsureSuccessStatusCode();

        // With no filter, both platform rows come back. With platform 2, only that row does.
        Assert.Equal(2, (await Get(null, md5)).Count);
        var row = Assert.Single(await Get(2, md5));
        Assert.Equal("https://cdn.test/p2.png", row.platform_url);
    }

    [Fact]
    public async Task A_hash_in_upper_case_or_with_spaces_finds_the_same_row()
    {
        var md5 = NewMd5('c');

        (await AddOrUpdate(Item(md5.ToUpperInvariant(), 1, "https://cdn.test/case.png"))).EnsureSuccessStatusCode();

        // A padded copy and an upper-case copy of one hash must yield exactly one row whose md5 is
        // lower-case, so the test needs the service to trim, lower-case and not return duplicates.
        var row = Assert.Single(await Get(null, "  " + md5 + " ", md5.ToUpperInvariant()));
        Assert.Equal(md5, row.md5);
    }

    [Theory]
    [InlineData("empty array")]
    [InlineData("over-long URL")]
    public async Task Bad_input_is_refused(string fault)
    {
        // The long URL is 17 characters of prefix plus 1000, so 1017 in all. Both faults are
        // expected to surface as status 500.
        var response = fault switch
        {
            "empty array" => await AddOrUpdate(),
            _ => await AddOrUpdate(Item(NewMd5(), 1, "https://cdn.test/" + new string('x', 1000)))
        };

        Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
    }

    [Fact]
    public async Task A_batch_with_a_malformed_hash_writes_the_good_items_and_fails()
    {
        var good = NewMd5('5');

        // Although the malformed "zz" item comes first, the good item after it must still be
        // stored while the request as a whole fails.
        var response = await AddOrUpdate(Item("zz", 1, "https://cdn.test/bad.png"), Item(good, 1, "https://cdn.test/good.png"));

        Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        Assert.Equal("https://cdn.test/good.png", Assert.Single(await Get(null, good)).platform_url);
    }

    [Fact]
    public async Task GetImageCache_without_a_body_gives_an_empty_list()
    {
        // A request with no body at all must still succeed, and its reply must be exactly the text
        // "[]".
        var response = await _client.PostAsync("/ImageCache/GetImageCache", null);

        response.EnsureSuccessStatusCode();
        Assert.Equal("[]", await response.Content.ReadAsStringAsync());
    }
}
