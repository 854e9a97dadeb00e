/*
 * Reads a stream from its current position to the end into memory and returns the bytes as Base64
 * text.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace DalleRio
{
    public static class StreamExtensions
    {
        public static async Task<String> ConvertStreamToBase64Async(this Stream str)
        {
            if (str.IsNull())
                throw new ArgumentNullException(nameof(str));

            var memoryStream = new MemoryStream();

            try
            {
                await str.CopyToAsync(memoryStream);
                return Convert.ToBase64String(memoryStream.ToArray());
            }
            finally
            {
                // The buffer is disposed even when the copy throws.
                memoryStream?.Dispose();
            }
        }
    }
}
