/*
 * Returns the object as a Stream, or null if it is not one.
 */
using System.IO;
using System.Windows.Forms;



namespace Embedded.Resources
{
	internal sealed class StreamAsHelper
	{
		// Methods
		internal static Stream AsStream( object value)
		{
			return value as Stream;
		}
	}
}
