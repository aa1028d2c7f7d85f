// Stand-in for SamHaXe (samhaxe.exe, the haXe asset compiler), which the client's ExportSwf runs in tools\ as
// "samhaxe.exe samhaxe.xml lib.swf". It checks samhaxe.conf.xml beside itself (its modules folder must exist) and
// the resource manifest (every imported library must be a SWF file, every imported image must exist), then writes
// the asset library: each <img:image> as a DefineBitsJPEG2 tag bound to its class name by one SymbolClass tag.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

static class Program
{
    const string Shx = "http://mindless-labs.com/samhaxe";
    const string Img = "http://mindless-labs.com/samhaxe/modules/Image";
    const string SwfNs = "http://mindless-labs.com/samhaxe/modules/Swf";

    static int Main(string[] args)
    {
        try
        {
            if (args.Length != 2)
                throw new ArgumentException("usage: samhaxe <resources.xml> <output.swf>");

            XmlDocument conf = new XmlDocument();
            conf.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "samhaxe.conf.xml"));
            XmlElement modules = (XmlElement)conf.SelectSingleNode("/samhaxe/modules");
            if (modules == null || !Directory.Exists(modules.GetAttribute("path")))
                throw new DirectoryNotFoundException("samhaxe.conf.xml: modules folder not found: " + (modules == null ? "" : modules.GetAttribute("path")));

            XmlDocument doc = new XmlDocument();
            doc.Load(args[0]);
            XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("shx", Shx);
            ns.AddNamespace("img", Img);
            ns.AddNamespace("swf", SwfNs);
            if (doc.SelectSingleNode("/shx:resources/shx:frame", ns) == null)
                throw new XmlException(args[0] + ": no shx:resources/shx:frame");

            foreach (XmlElement lib in doc.SelectNodes("//swf:library", ns))
                Swf.ReadTags(lib.GetAttribute("import"));

            List<byte[]> tags = new List<byte[]>();
            MemoryStream symbols = new MemoryStream();
            BinaryWriter sw = new BinaryWriter(symbols);
            XmlNodeList images = doc.SelectNodes("//img:image", ns);
            sw.Write((ushort)images.Count);
            ushort id = 0;
            foreach (XmlElement image in images)
            {
                string file = image.GetAttribute("import");
                if (!File.Exists(file))
                    throw new FileNotFoundException("image not found: " + file);
                id++;
                MemoryStream body = new MemoryStream();
                body.Write(BitConverter.GetBytes(id), 0, 2);
                byte[] data = File.ReadAllBytes(file);
                body.Write(data, 0, data.Length);
                tags.Add(Swf.Tag(21, body.ToArray()));
                sw.Write(id);
                sw.Write(Encoding.UTF8.GetBytes(image.GetAttribute("class") + "\0"));
            }
            tags.Add(Swf.Tag(76, symbols.ToArray()));
            Swf.Write(args[1], 9, 1, 1, 30, tags);
            return 0;
        }
        catch (Exception e)
        {
            Console.Error.WriteLine("samhaxe: " + e.Message);
            return 1;
        }
    }
}
