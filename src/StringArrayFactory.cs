/*
 * Allocates a string array of the given size with every element null.
 */
using System.Windows.Forms;



namespace Embedded.Resources
{
	internal sealed class StringArrayFactory
	{
		// Methods
		internal static string[] CreateStringArray( int size)
		{
			return new string[size];
		}
	}
}
