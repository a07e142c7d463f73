/*
 * Returns the runtime type handle of the type named in the return statement.
 */
using System;
using System.Windows.Forms;



namespace Embedded.Resources
{
	internal sealed class ProviderHandleProvider
	{
		// Methods
		internal static RuntimeTypeHandle GetProviderTypeHandle()
		{
			return typeof(c0f39b14c51d4759efb7f1ffbeae7de72).TypeHandle;
		}
	}
}
