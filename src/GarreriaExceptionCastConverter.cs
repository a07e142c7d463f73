/*
 * Casts an object to GARRERIAException; other types throw InvalidCastException, while null passes
 * through as null.
 */
using System.Windows.Forms;
using GARRERIA.Base.Systems;



namespace Embedded.Resources
{
	internal sealed class GarreriaExceptionCastConverter
	{
		// Methods
		internal static GARRERIAException CastToGarreriaException( object value)
		{
			return (GARRERIAException)value;
		}
	}
}
