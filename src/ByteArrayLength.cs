/*
 * Returns a byte array's element count as a UIntPtr value.
 */
using System;
using System.Windows.Forms;



namespace Embedded.Resources
{
	internal sealed class ByteArrayLength
	{
		// Methods
		internal static UIntPtr GetLength( byte[] value)
		{
			return (UIntPtr)value.Length;
		}
	}
}
