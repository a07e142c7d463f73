/*
 * Returns the runtime type handle of the Logger type.
 */
using System;
using System.Windows.Forms;



namespace Embedded.Resources
{
	internal sealed class LoggerHandleProvider
	{
		// Methods
		internal static RuntimeTypeHandle GetLoggerTypeHandle()
		{
			return typeof(Logger).TypeHandle;
		}
	}
}
