/*
 * Returns true when the two strings differ by ordinal value comparison.
 */
using System.Windows.Forms;



namespace Embedded.Resources
{
	internal sealed class StringNotEqualsHelper
	{
		// Methods
		internal static bool NotEquals( string first, string second)
		{
			return first != second;
		}
	}
}
