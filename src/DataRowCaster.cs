/*
 * Casts an object to DataRow and throws InvalidCastException on other types.
 */
using System.Windows.Forms;
using System.Data;



namespace Embedded.Resources
{
	internal sealed class DataRowCaster
	{
		// Methods
		internal static DataRow CastToDataRow( object value)
		{
			return (DataRow)value;
		}
	}
}
