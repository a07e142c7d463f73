/*
 * Joins two strings in order, treating a null argument as empty.
 */
using System.Windows.Forms;



namespace Embedded.Resources
{
	internal sealed class StringPairJoiner
	{
		// Methods
		internal static string Concat( string first, string second)
		{
			return first + second;
		}
	}
}
