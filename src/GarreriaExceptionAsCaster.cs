using System.Windows.Forms;
using GARRERIA.Base.Systems;



namespace Embedded.Resources
{
	/// <summary>
	/// Returns null, not an exception, when value isn't GARRERIAException.
	/// </summary>
	internal sealed class GarreriaExceptionAsCaster
	{
		// Methods
		internal static GARRERIAException AsGarreriaException( object value)
		{
			return value as GARRERIAException;
		}
	}
}
