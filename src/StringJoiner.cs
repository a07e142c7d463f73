/*
 * Joins four strings in order, and a null argument adds nothing instead of throwing.
 */
using System.Windows.Forms;



namespace Embedded.Resources
{
	internal sealed class StringJoiner
	{
		// Methods
		internal static string Concat( string first, string second, string third, string fourth)
		{
			return first + second + third + fourth;
		}
	}
}
