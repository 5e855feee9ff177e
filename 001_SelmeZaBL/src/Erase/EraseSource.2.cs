using SelmeZa.Common;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.DataSource;
using System;
using System.Collections.Generic;

namespace SelmeZa.BL.Erase
{
    public partial class EraseSource : IReadable, IWithSize
    {
        /// <summary>
        /// Supplies erase data of SizeInBytes; every read returns the same sector pattern whatever
        /// the offset, since the buffer is built once here.
        /// </summary>
        public EraseSource(long sizeInBytes, string pattern, int sectorSize)
        {
            SizeInBytes = sizeInBytes;
            __Buffer = GetBuffer(pattern, sectorSize);
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Fills the whole destination by repeating the buffer; byteOffset is ignored because every
        /// buffer-length chunk holds identical bytes.
        /// </summary>
        public int Read(Span<byte> dstBuffer, long byteOffset)
        {
            int ___totalRead = 0;
            int ___totalToRead = dstBuffer.Length;

            while (___totalRead < ___totalToRead)
            {
                int ___toRead = Math.Min(__Buffer.Length, ___totalToRead - ___totalRead);
                if (___totalRead + ___toRead > ___totalToRead)
                    ___toRead = ___totalToRead - ___totalRead;

                var ___bufferSpan = __Buffer.Span;
                ___bufferSpan
                    .Slice(0, ___toRead)
                    .CopyTo(dstBuffer.Slice(___totalRead, ___toRead));

                ___totalRead += ___toRead;
            }

            return ___totalRead;
        }

        private byte[] GetBuffer(string pattern, int sectorSize)
        {
            byte[] ___pattern = PrepareSector(pattern, sectorSize);

            // Rounds about 2 MB down to whole sectors, e.g. sectorSize 4096 gives 512 sectors, so
            // each copy below lands on a sector boundary and never runs past the end.
            byte[] ___result = new byte[2 * 1024 * 1024 / sectorSize * sectorSize];
            int ___offset = 0;

            while (___offset < ___result.Length)
            {
                ___pattern.CopyTo(___result, ___offset);
                ___offset += ___pattern.Length;
            }

            return ___result;
        }

        private byte[] PrepareSector(string pattern, int sectorSize)
        {
            byte[] ___pattern = Common.Helper.ConvertHexStringToByteArray(pattern, false).ToArray();

            byte[] ___result = new byte[sectorSize];
            for (int i = 0; i < ___result.Length; i++)
            {
                // Repeats the pattern cyclically; a sector size not divisible by the pattern
                // length cuts off its last repeat.
                ___result[i] = ___pattern[i % ___pattern.Length];
            }

            return ___result;
        }
    }
}
