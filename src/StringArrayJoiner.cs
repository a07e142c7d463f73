/*
 * Concatenates every string in the array in order, with null elements counting as empty.
 */
using System.Windows.Forms;



namespace Embedded.Resources
{
	internal sealed class StringArrayJoiner
	{
		// Methods
		internal static string ConcatAll( string[] values)
		{
			return string.Concat(values);
		}
	}
}
