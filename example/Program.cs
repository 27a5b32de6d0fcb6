// Runs the parsers as a downloader does: joins them, lets the first that supports the address parse
// it (a plain name goes to DownloadByNameParser) and prints what comes back.
using System;
using System.Collections.Generic;
using System.Linq;
using AuthenticationManager;
using Configuration;
using Parser.Parsers;
using Parser.Parsers.Base;
using Parser.Parsers.YouTubeParser;
using Parser.Parsers.YouTubeSearch;

// Exactly one argument is accepted: an address or a plain name. Anything else prints usage and
// exits with 1.
if (args.Length != 1)
{
    Console.WriteLine("usage: dotnet run --project example -- ADDRESS_OR_NAME");
    return 1;
}

AuthenticatorBase authenticator = new AuthenticatorBase();
YouTubeParser youTubeParser = new YouTubeParser(authenticator);
VineParser vineParser = new VineParser(authenticator);
// FirstOrDefault takes the first parser that accepts the address, so this order decides which
// parser handles an address that more than one accepts.
ParserBase[] parsers =
{
    new VKWallParser(authenticator, new VKParser()),
    new VimeoParser(authenticator),
    vineParser,
    new VineUserParser(vineParser, authenticator),
    new YouTubeShare(authenticator, youTubeParser),
    new YouTubeSearchResultParser(authenticator, youTubeParser, new YoutubePlaylistParser(authenticator))
};
// DownloadByNameParser is used only when no parser in the array accepts the argument.
ParserBase parser = parsers.FirstOrDefault(p => p.IsUrlSupported(args[0])) ?? new DownloadByNameParser(authenticator, youTubeParser);
ParseResult result = parser.ParseUrl(new ParseConfig(args[0], GlobalConfiguration.Instance));

Console.WriteLine(parser.GetSource() + " (" + parser.GetParserId() + "): " + result.Result);
if (result is VideoParseResult video)
{
    Console.WriteLine(video.Title + ", " + Utils.SecondsToString(video.Duration) + ", " + video.Image);
    // VideoLinks and Videos are null in empty results, so both loops fall back to an empty list.
    foreach (VideoLink link in video.VideoLinks ?? new List<VideoLink>())
    {
        Console.WriteLine("  " + link.Format.Extension + " " + link.Format.Height + "p " + link.Format.AudioBitrate + " kbps: " + link.Url);
    }
}
else if (result is PlaylistParserResult playlist)
{
    Console.WriteLine(playlist.Title);
    foreach (PlaylistVideo item in playlist.Videos ?? new List<PlaylistVideo>())
    {
        Console.WriteLine("  " + item.Title + ", " + item.Duration + ": " + item.VideoUrl);
    }
}
return 0;
