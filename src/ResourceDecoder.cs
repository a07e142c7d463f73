/*
 * Turns an embedded resource stream into a byte array. It skips a short header and reads a flag
 * byte, then DES-decrypts and inflates the payload as the flags direct, or returns the remaining
 * bytes as they are. Output is staged in two shared static MemoryStreams, so DecodeLocked
 * serializes decoding on SyncRoot, and DecodeResource calls DecodeStream directly if the locked
 * call throws.
 */
using System;
using System.Text;
using System.Reflection;
using System.Globalization;
using System.Resources;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Runtime.Versioning;
using System.Threading;

namespace Embedded.Resources
{
	internal sealed class ByteHolder
	{
		internal static byte[] EmptyBytes;
	}

	internal sealed class EmptyStreamHolder
	{
		internal static System.IO.MemoryStream EmptyStream;
	}

	internal class ResourceDecoder
	{
		private static readonly object SyncRoot;
		private static readonly int DecryptCapacity;
		private static readonly int InflateCapacity;
		private static readonly MemoryStream DecryptBuffer;
		private static readonly MemoryStream InflateBuffer;
		/// <summary>
		/// Both staging buffers start as zero-capacity streams that grow as bytes are written. The
		/// two capacity fields hold the values that the capacity checks compare against.
		/// </summary>
		static ResourceDecoder()
		{
			DecryptBuffer = EmptyStreamHolder.EmptyStream;
			InflateBuffer = EmptyStreamHolder.EmptyStream;
			DecryptCapacity = int.MaxValue;
			InflateCapacity = int.MinValue;
			DecryptBuffer = new MemoryStream( 0 );
			InflateBuffer = new MemoryStream( 0 );
			SyncRoot = new object();
		}
		/// <summary>
		/// Reads the 16 hex digits after "PublicKeyToken=" in the assembly's full name and returns
		/// them as 8 bytes in text order. For example, "0123456789abcdef" parses to a long, becomes
		/// little-endian bytes on a little-endian machine, and after reversal gives 01 23 45 67 89
		/// ab cd ef.
		/// </summary>
		private static byte[] GetPublicKeyToken( Assembly assembly )
		{
			try
			{
				string fullName = assembly.FullName;
				int index = fullName.IndexOf( "PublicKeyToken=" );
				
				if ( index < 0 )
				{ 
					index = fullName.IndexOf( @"publickeytoken=" );
				}
				if ( index < 0 )
				{
					return ByteHolder.EmptyBytes;
				}
				// 15 is the length of "PublicKeyToken=", so index now points at the token's first
				// character.
				index += 15;

				// A value starting with n, such as "null", means there is no token.
				if ( fullName[index] == 'n' || fullName[index] == 'N' )
				{
					return ByteHolder.EmptyBytes;
				}
				string tokenText = fullName.Substring( index, 16 );
				long tokenValue = long.Parse( tokenText, NumberStyles.HexNumber );
				byte[] tokenBytes = BitConverter.GetBytes( tokenValue );
				Array.Reverse( tokenBytes );
				return tokenBytes;
			}
			catch
			{
			}
			// Any parse or substring failure is swallowed and yields null.
			return null;
		}
		/// <summary>
		/// The lock covers the whole decode because both staging buffers are shared by every call.
		/// </summary>
		internal static byte[] DecodeLocked( Stream stream )
		{
			byte[] result;
			Monitor.Enter( SyncRoot );
			try
			{
				result = DecodeStream( 0x0061, stream );
			}
			finally
			{
				Monitor.Exit( SyncRoot );
			}
			return result;
		}
		/// <summary>
		/// If the locked decode throws, decoding is tried again without the lock on the same
		/// stream, starting from its current position.
		/// </summary>
		internal static byte[] DecodeResource( long offset, Stream stream )
		{
			try
			{
				return DecodeLocked( stream );
			}
			catch
			{
				return DecodeStream( 0x0061, stream );
			}
		}
		internal static byte[] DecodeStream( long offset, object source )
		{
			Stream input = source as Stream;
			Stream current = input;
			MemoryStream result = EmptyStreamHolder.EmptyStream;
			// The loop runs three times and discards three header bytes; the next byte read is the
			// flag byte.
			for ( int index = 1; index < 4; index++ )
			{
				input.ReadByte();
			}
			ushort flags = (ushort)input.ReadByte();
			// The flags are stored inverted: after inversion, bit 2 selects DES decryption and bit
			// 8 selects inflation, and decryption runs first when both are set. For example, a
			// stored 0xF5 inverts to 0xFF0A, which sets both bits.
			flags = (ushort)~flags;
			if ( ( flags & 2 ) != 0 )
			{
				DESCryptoServiceProvider des = new DESCryptoServiceProvider();
				byte[] iv = new byte[8];
				// Eight IV bytes come right after the flag byte, followed by eight key bytes.
				input.Read( iv, 0, 8 );
				des.IV = iv;
				byte[] key = new byte[8];
				input.Read( key, 0, 8 );
				bool keyIsEmpty = true;
				byte[] checkedKey = key;
				for ( int position = 0; position < checkedKey.Length; position++ )
				{
					byte value = checkedKey[position];
					if ( value != 0 )
					{
						keyIsEmpty = false;
						break;
					}
				}
				// When every key byte read is zero, the key comes from the executing assembly's
				// public key token instead.
				if ( keyIsEmpty )
				{
					key = GetPublicKeyToken( Assembly.GetExecutingAssembly() );
				}
				des.Key = key;
				if ( DecryptBuffer == null )
				{
					if ( DecryptCapacity == int.MaxValue )
					{
						DecryptBuffer.Capacity = (int)input.Length;
					}
					else
					{
						DecryptBuffer.Capacity = DecryptCapacity;
					}
				}
				// Writing restarts at the front of the shared buffer.
				DecryptBuffer.Position = 0L;
				ICryptoTransform decryptor = des.CreateDecryptor();
				int blockSize = decryptor.InputBlockSize;
				byte[] outputBlock = new byte[decryptor.OutputBlockSize];
				byte[] inputBlock = new byte[decryptor.InputBlockSize];
				int readPosition = (int)input.Position;
				// Full blocks are transformed only while more than one block remains, so the last
				// block always goes to TransformFinalBlock, which strips the padding. For example,
				// with 16 bytes left, one block is transformed here and the final 8 go to
				// TransformFinalBlock.
				while ( readPosition + blockSize < input.Length )
				{
					input.Read( inputBlock, 0, blockSize );
					int	written = decryptor.TransformBlock( inputBlock, 0, blockSize, outputBlock, 0 );
					DecryptBuffer.Write( outputBlock, 0, written );
					readPosition += blockSize;
				}
				input.Read( inputBlock, 0, (int)( input.Length - readPosition ) );
				byte[] finalBlock = decryptor.TransformFinalBlock( inputBlock, 0, (int)( input.Length - readPosition ) );
				DecryptBuffer.Write( finalBlock, 0, finalBlock.Length );
				// The decrypted buffer, rewound to its start, becomes the input that inflation
				// reads.
				current = DecryptBuffer;
				current.Position = 0L;
				result = DecryptBuffer;
			}
			if ( ( flags & 8 ) != 0 )
			{
				if ( InflateBuffer == null )
				{
					if ( InflateCapacity == int.MinValue )
					{
						InflateBuffer.Capacity = (int)( current.Length * 2 );
					}
					else
					{
						InflateBuffer.Capacity = InflateCapacity;
					}
				}
				InflateBuffer.Position = 0L;
				DeflateStream inflater = new DeflateStream( current, CompressionMode.Decompress );
				int chunkSize = 1000;
				byte[] chunk = new byte[ chunkSize ];
				int read;
				do
				{
					read = inflater.Read( chunk, 0, chunkSize );
					if ( read > 0 )
					{
						InflateBuffer.Write( chunk, 0, read );
					}
				}
				while ( read >= chunkSize );
				result = InflateBuffer;
			}
			// If neither step ran, result still holds EmptyStreamHolder.EmptyStream. When that is
			// null, the bytes after the flag byte are returned unchanged.
			if ( result != null )
			{
				return result.ToArray();
			}
			byte[] remaining = new byte[((int)( input.Length - input.Position ))];
			input.Read( remaining, 0,(int)( remaining.Length ) );
			return remaining;
		}
	}
}
