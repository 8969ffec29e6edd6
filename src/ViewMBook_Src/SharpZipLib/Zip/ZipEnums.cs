/*
 * Zip entry compression method codes, and general-purpose bit flags for an entry that combine
 * through the Flags attribute.
 */
using System;

namespace ICSharpCode.SharpZipLib.Zip
{
	public enum CompressionMethod
	{
		Stored = 0,
		Deflated = 8,
		Deflate64 = 9,
		BZip2 = 11,
		WinZipAES = 99
	}

	[Flags]
	internal enum GeneralBitFlags
	{
		Encrypted = 1,
		Method = 6,
		Descriptor = 8,
		Reserved = 16,
		Patched = 32,
		StrongEncryption = 64,
		EnhancedCompress = 4096,
		HeaderMasked = 8192
	}
}
