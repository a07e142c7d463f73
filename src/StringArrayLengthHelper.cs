/*
 * Returns a string array's element count converted to a UIntPtr.
 */
using System;
using System.Windows.Forms;



namespace Embedded.Resources
{
	internal sealed class StringArrayLengthHelper
	{
		// Methods
		internal static UIntPtr GetLength( string[] value)
		{
			return (UIntPtr)value.Length;
		}
	}
}
