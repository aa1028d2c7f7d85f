// Part of the stand-ins for SamHaXe and haXe (stubs/tools): writes and reads the tags of an uncompressed SWF file.
using System;
using System.Collections.Generic;
using System.IO;

static class Swf
{
    /// <summary>One tag record: code and length in the header, then the body.</summary>
    public static byte[] Tag(int code, byte[] body)
    {
        MemoryStream ms = new MemoryStream();
        BinaryWriter w = new BinaryWriter(ms);
        if (body.Length < 0x3F)
            w.Write((ushort)(code << 6 | body.Length));
        else
        {
            w.Write((ushort)(code << 6 | 0x3F));
            w.Write(body.Length);
        }
        w.Write(body);
        return ms.ToArray();
    }

    /// <summary>"FWS", the version, the file length, the frame size in twips, the frame rate, one frame, the tags, End.</summary>
    public static void Write(string path, int version, int width, int height, int fps, IEnumerable<byte[]> tags)
    {
        MemoryStream body = new MemoryStream();
        int[] rect = { 0, width * 20, 0, height * 20 };
        int nbits = 1;
        foreach (int v in rect)
            while (v >= 1 << (nbits - 1)) nbits++;
        int acc = 0, count = 0;
        Action<int, int> put = (v, n) =>
        {
            for (int i = n - 1; i >= 0; i--)
            {
                acc = acc << 1 | (v >> i & 1);
                if (++count % 8 == 0) { body.WriteByte((byte)acc); acc = 0; }
            }
        };
        put(nbits, 5);
        foreach (int v in rect) put(v, nbits);
        if (count % 8 != 0) body.WriteByte((byte)(acc << (8 - count % 8)));
        body.WriteByte(0);
        body.WriteByte((byte)fps);
        body.WriteByte(1);
        body.WriteByte(0);
        foreach (byte[] tag in tags) body.Write(tag, 0, tag.Length);
        body.Write(new byte[] { 0, 0 }, 0, 2);

        using (BinaryWriter w = new BinaryWriter(File.Create(path)))
        {
            w.Write(new byte[] { (byte)'F', (byte)'W', (byte)'S', (byte)version });
            w.Write((int)body.Length + 8);
            w.Write(body.ToArray());
        }
    }

    /// <summary>The tag records (code, whole record) of an uncompressed SWF, End left out.</summary>
    public static List<KeyValuePair<int, byte[]>> ReadTags(string path)
    {
        byte[] data = File.ReadAllBytes(path);
        if (data.Length < 9 || data[0] != 'F' || data[1] != 'W' || data[2] != 'S')
            throw new InvalidDataException(path + " is not an uncompressed SWF file");
        int pos = 8 + (5 + 4 * (data[8] >> 3) + 7) / 8 + 4;
        List<KeyValuePair<int, byte[]>> tags = new List<KeyValuePair<int, byte[]>>();
        while (pos + 2 <= data.Length)
        {
            int start = pos;
            int header = BitConverter.ToUInt16(data, pos);
            int length = header & 0x3F;
            pos += 2;
            if (length == 0x3F) { length = BitConverter.ToInt32(data, pos); pos += 4; }
            if (header >> 6 == 0) break;
            pos += length;
            if (pos > data.Length) throw new InvalidDataException(path + ": a tag runs past the end of the file");
            byte[] record = new byte[pos - start];
            Array.Copy(data, start, record, 0, record.Length);
            tags.Add(new KeyValuePair<int, byte[]>(header >> 6, record));
        }
        return tags;
    }
}
