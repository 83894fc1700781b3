using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using SyroNex.Models;

namespace SyroNex.Services;

/// <summary>
/// Reads an M3U playlist: each #EXTINF line (tvg-logo, group-title, name after the comma) with the URL
/// line that follows it becomes a channel; the group title is its category.
/// </summary>
public partial class M3uService
{
    private readonly HttpClient _http;

    public M3uService(HttpClient http)
    {
        _http = http;
    }

    public async Task<List<Channel>> LoadChannelsAsync(string url) => Parse(await _http.GetStringAsync(url));

    public static List<Channel> Parse(string text)
    {
        var channels = new List<Channel>();
        Channel? pending = null;
        foreach (var raw in text.Split('\n'))
        {
            var line = raw.Trim();
            if (line.StartsWith("#EXTINF", StringComparison.OrdinalIgnoreCase))
            {
                var attributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (Match m in AttributeRegex().Matches(line))
                    attributes[m.Groups[1].Value] = m.Groups[2].Value;
                // The name follows the first comma after the last quoted attribute value.
                var comma = line.IndexOf(',', line.LastIndexOf('"') + 1);
                pending = new Channel
                {
                    Name = comma >= 0 ? line[(comma + 1)..].Trim() : "",
                    StreamIcon = attributes.GetValueOrDefault("tvg-logo"),
                    CategoryId = attributes.GetValueOrDefault("group-title")
                };
            }
            else if (pending != null && line.Length > 0 && !line.StartsWith('#'))
            {
                pending.StreamUrl = line;
                pending.Id = line;
                if (pending.Name.Length == 0) pending.Name = line;
                channels.Add(pending);
                pending = null;
            }
        }
        return channels;
    }

    [GeneratedRegex("([\\w-]+)=\"([^\"]*)\"")]
    private static partial Regex AttributeRegex();
}
