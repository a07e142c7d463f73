/*
 * Decodes one embedded manifest resource into the shared static Data array when the type
 * initializes, then reads typed values and length-prefixed byte blocks from it at offsets the
 * caller gives. Every reader is static and relies on that constructor having filled Data.
 */
using System;
using System.Text;
using System.Reflection;
using System.Resources;
using System.IO;
using System.Security.Cryptography;
using System.Runtime.Versioning;

namespace Embedded.Resources
{
	internal class BlobReader
	{
		internal static readonly byte[] Data;
		internal readonly int PrimaryOffset;
		internal readonly int SecondaryOffset;
		static BlobReader()
		{
			if ( Data == null )
			{
				string resourceName = @"RlRTLkZUU0hSTVNjaGVkdWxlck5ldyU=";
					// The resource name is stored Base64-encoded and is turned back into UTF-8
					// text before the lookup.
					byte[] nameBytes = Convert.FromBase64String( resourceName );
					resourceName = Encoding.UTF8.GetString(nameBytes, 0, nameBytes.Length);

				Stream resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream( resourceName );
				Data = ResourceDecoder.DecodeResource( 0x0061, resourceStream );
			}
		}
		
		internal static int ReadInt32( int offset)
		{
			// BitConverter uses the machine's byte order, and offset must leave four bytes inside
			// Data.
			return BitConverter.ToInt32( Data, offset );
		}

		internal static long ReadInt64( int offset)
		{
			return BitConverter.ToInt64( Data, offset );
		}

		internal static float ReadSingle( int offset)
		{
			return BitConverter.ToSingle( Data, offset );
		}

		internal static double ReadDouble( int offset)
		{
			return BitConverter.ToDouble( Data, offset );
		}

		internal static void ReadBlock( Array destination, int offset)
		{
			int length = 0;
			// Prefix forms: top bit clear means a one-byte length of 0–127; bits 10 mean 14 bits
			// over two bytes; bits 11 mean 30 bits over four. For example, 0x81 0x02 gives
			// (0x01<<8)|0x02 = 258, and the data starts two bytes later.
			if ( ( Data[offset] & 0x80 ) == 0 )
			{
				length = (int)Data[offset];
				offset++;
			}
			else if ( ( Data[offset] & 0x40 ) == 0 )
			{
				length = ((int) ( Data[offset] & ~0x80 )) << 8;
				length = length | (int)Data[offset + 1];
				offset += 2;
			}
			else
			{
				length = ((int) ( Data[offset] & ~0xc0 )) << 24;
				length = length | ( ( (int) ( Data[offset + 1] ) ) << 16 );
				length = length | ( ( (int) ( Data[offset + 2] ) ) << 8 );
				length = length | (int)Data[offset + 3];
				offset += 4;
			}
			// A zero length copies nothing, and the length counts bytes, not destination elements.
			if ( length < 1 )
				return;
			Buffer.BlockCopy( (Array)Data, offset, destination, 0, length );
		}
	}
}
