/*
 * Decodes a second embedded resource into the static Data array when the type initializes. Strings
 * are then read from it, each stored as a length prefix followed by UTF-16 text.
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
	internal class StringTable
	{
		internal static readonly byte[] Data;
		internal readonly int BaseOffset;
		static StringTable()
		{
			if ( Data == null )
			{
				// As in BlobReader, the Base64 name is decoded to UTF-8 before the resource
				// lookup.
				string resourceName = @"RlRTLkZUU0hSTVNjaGVkdWxlck5ldyQ=";
					byte[] nameBytes = Convert.FromBase64String( resourceName );
					resourceName = Encoding.UTF8.GetString(nameBytes, 0, nameBytes.Length);

				Stream resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream( resourceName );
				Data = ResourceDecoder.DecodeResource( 0x0061, resourceStream );
			}
		}
		internal static string ReadString( int offset)
		{
			int length = 0;
			// The length prefix uses the same one-, two- or four-byte forms as
			// BlobReader.ReadBlock. The length counts bytes, so a prefix of 0x0A yields five
			// UTF-16 characters.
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
			// A zero length returns string.Empty without decoding anything.
			if ( length < 1 )
				return string.Empty;
			string text = Encoding.Unicode.GetString( Data, offset, length);
			// Interning makes repeated reads of the same text return one shared string instance.
			return string.Intern( text );
		}
	}
}
