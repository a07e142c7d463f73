/*
 * Joins three strings in order, treating any null argument as empty.
 */
using System.Windows.Forms;



namespace Embedded.Resources
{
	internal sealed class StringTripleJoiner
	{
		// Methods
		internal static string Concat3( string first, string second, string third)
		{
			return first + second + third;
		}
	}
}
