/*
 * Allocates a zero-filled byte array of the requested size.
 */
using System.Windows.Forms;



namespace Embedded.Resources
{
	internal sealed class ByteArrayFactory
	{
		// Methods
		internal static byte[] CreateBuffer( int size)
		{
			return new byte[size];
		}
	}
}
