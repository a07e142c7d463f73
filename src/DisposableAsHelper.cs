/*
 * Returns the object as IDisposable, or null when it does not implement it.
 */
using System;
using System.Windows.Forms;



namespace Embedded.Resources
{
	internal sealed class DisposableAsHelper
	{
		// Methods
		internal static IDisposable AsDisposable( object value)
		{
			return value as IDisposable;
		}
	}
}
