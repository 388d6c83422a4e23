using System;
using System.IO;
using System.Linq;

namespace CommonLib.files
{
    /// <summary>Attached pictures: the file must be a JPEG, PNG or TIFF picture.</summary>
    public static class ImageChecker
    {
        static readonly byte[][] signatures =
        {
            new byte[] { 0xFF, 0xD8, 0xFF },
            new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A },
            new byte[] { 0x49, 0x49, 0x2A, 0x00 },
            new byte[] { 0x4D, 0x4D, 0x00, 0x2A }
        };

        /// <summary>Throws, with the reason, when the file is missing or its content is no such picture.</summary>
        public static void checkImageException(string fn)
        {
            if (!File.Exists(fn)) throw new FileNotFoundException("Не найден файл " + fn, fn);
            byte[] head = new byte[8];
            int n;
            using (FileStream fs = File.OpenRead(fn)) n = fs.Read(head, 0, head.Length);
            if (!signatures.Any(s => n >= s.Length && s.SequenceEqual(head.Take(s.Length))))
                throw new InvalidDataException("Файл " + Path.GetFileName(fn) + " не является изображением JPEG, PNG или TIFF");
        }
    }
}
