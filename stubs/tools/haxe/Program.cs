// Stand-in for the haXe compiler (haxe.exe), which the client's ExportSwf runs in tools\ as
// "haxe.exe -main Main.hx -swf-header W:H:FPS:COLOR -swf-lib lib.swf -swf9 temp.swf". It checks its inputs:
// the main file holds class Main, every class extending flash.display.Bitmap has a symbol in the -swf-lib library,
// the header is W:H:FPS:RRGGBB. It writes a SWF 9 of that stage size, frame rate and background colour holding the
// library's tags in one frame (no ActionScript is compiled).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

static class Program
{
    static int Main(string[] args)
    {
        try
        {
            Dictionary<string, string> opt = new Dictionary<string, string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
                opt[args[i]] = args[i + 1];
            foreach (string key in new[] { "-main", "-swf-header", "-swf-lib", "-swf9" })
                if (!opt.ContainsKey(key))
                    throw new ArgumentException("missing " + key);

            string main = opt["-main"].EndsWith(".hx") ? opt["-main"] : opt["-main"] + ".hx";
            string code = File.ReadAllText(main);
            if (!Regex.IsMatch(code, @"\bclass\s+Main\b"))
                throw new InvalidDataException(main + ": class Main not found");

            string[] header = opt["-swf-header"].Split(':');
            int width, height, fps, color;
            if (header.Length != 4 || !int.TryParse(header[0], out width) || !int.TryParse(header[1], out height)
                || !int.TryParse(header[2], out fps) || !int.TryParse(header[3], NumberStyles.HexNumber, null, out color)
                || width <= 0 || height <= 0 || fps <= 0 || fps > 255)
                throw new ArgumentException("bad -swf-header " + opt["-swf-header"]);

            List<byte[]> tags = new List<byte[]>();
            tags.Add(Swf.Tag(69, new byte[] { 0x08, 0, 0, 0 }));   // FileAttributes: ActionScript 3
            tags.Add(Swf.Tag(9, new byte[] { (byte)(color >> 16), (byte)(color >> 8), (byte)color }));
            List<string> symbols = new List<string>();
            foreach (KeyValuePair<int, byte[]> tag in Swf.ReadTags(opt["-swf-lib"]))
            {
                if (tag.Key == 76)
                {
                    // SymbolClass: count, then (character id, class name ending in 0) per symbol
                    int pos = (tag.Value[0] & 0x3F) == 0x3F ? 8 : 4;
                    while (pos < tag.Value.Length)
                    {
                        int end = Array.IndexOf(tag.Value, (byte)0, pos + 2);
                        symbols.Add(Encoding.UTF8.GetString(tag.Value, pos + 2, end - pos - 2));
                        pos = end + 1;
                    }
                }
                if (tag.Key != 1 && tag.Key != 9 && tag.Key != 69)
                    tags.Add(tag.Value);
            }
            foreach (Match m in Regex.Matches(code, @"\bclass\s+(\w+)\s+extends\s+flash\.display\.Bitmap\b"))
                if (!symbols.Contains(m.Groups[1].Value))
                    throw new InvalidDataException(main + ": no symbol " + m.Groups[1].Value + " in " + opt["-swf-lib"]);
            tags.Add(Swf.Tag(1, new byte[0]));                        // ShowFrame

            Swf.Write(opt["-swf9"], 9, width, height, fps, tags);
            return 0;
        }
        catch (Exception e)
        {
            Console.Error.WriteLine("haxe: " + e.Message);
            return 1;
        }
    }
}
