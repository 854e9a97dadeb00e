/*
 * Converts text to Zstandard-compressed UTF-8 bytes and back. Empty input on either side yields an
 * empty result, so an empty string round-trips.
 */
using System;
using System.IO.Compression;
using System.Text;
using ZstdSharp;

namespace DalleRio.Application.Extensions
{
	public static class CompressionExtensions
	{
		public static byte[] Compress(this string data)
		{
			if (data.IsNullOrEmpty()) return Array.Empty<byte>();

			var compressionLevel = 3;
			using var compressor = new Compressor(compressionLevel);

			var src = Encoding.UTF8.GetBytes(data);
			var compressed = compressor.Wrap(src);

			// ToArray hands the caller its own array.
			return compressed.ToArray();
		}

		public static string Decompress(this byte[] compressedData)
		{
			if (compressedData.IsNullOrEmpty()) return string.Empty;

			using var decompressor = new Decompressor();

			var decompressed = decompressor.Unwrap(compressedData);
			var decompressedData = Encoding.UTF8.GetString(decompressed);
			return decompressedData;
		}
	}
}
