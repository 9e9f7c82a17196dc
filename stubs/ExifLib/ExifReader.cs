// Stand-in for the ExifLib package (JPEG EXIF reader), plain: no EXIF parser. The reader only
// checks that the JPEG carries an EXIF block (APP1 "Exif"), as the real one fails without it;
// no tag is read, so GetTagValue always reports the tag as absent.
using System;
using System.IO;
using System.Text;

namespace ExifLib
{
    public enum ExifTags
    {
        Orientation = 0x0112
    }

    public class ExifReader : IDisposable
    {
        public ExifReader(Stream stream)
        {
            // JPEG: SOI (FF D8), then segments FF xx with a big-endian length; APP1 (FF E1) holds "Exif\0\0".
            using BinaryReader reader = new(stream, Encoding.ASCII, true);
            if (reader.ReadByte() != 0xFF || reader.ReadByte() != 0xD8)
                throw new Exception("Unable to locate EXIF content");
            while (stream.Position + 4 <= stream.Length)
            {
                if (reader.ReadByte() != 0xFF)
                    break;
                byte marker = reader.ReadByte();
                int length = (reader.ReadByte() << 8) | reader.ReadByte();
                long next = stream.Position + length - 2;
                if (marker == 0xE1 && length >= 8 && Encoding.ASCII.GetString(reader.ReadBytes(4)) == "Exif")
                    return;
                if (marker == 0xDA || length < 2)
                    break;
                stream.Seek(next, SeekOrigin.Begin);
            }
            throw new Exception("Unable to locate EXIF content");
        }

        public bool GetTagValue<T>(ExifTags tag, out T result)
        {
            result = default;
            return false;
        }

        public void Dispose()
        {
        }
    }
}
