/*
 * Compares two strings by ordinal value, so two nulls count as equal.
 */
using System.Windows.Forms;



namespace Embedded.Resources
{
	internal sealed class StringEqualsHelper
	{
		// Methods
		internal static bool AreEqual( string first, string second)
		{
			return first == second;
		}
	}
}
