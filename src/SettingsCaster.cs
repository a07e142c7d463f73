/*
 * Casts an object to Settings and throws InvalidCastException on other types.
 */
using System.Windows.Forms;
using GARRERIA.LorneDor.Properties;



namespace Embedded.Resources
{
	internal sealed class SettingsCaster
	{
		// Methods
		internal static Settings CastToSettings( object value)
		{
			return (Settings)value;
		}
	}
}
