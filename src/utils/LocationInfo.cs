/*
 * Holds a source position as row, column and character offset; note that the three-argument
 * constructor takes column before row.
 */
namespace Zenletia.Kablok.Runtime.utils
{
	public class LocationInfo
	{
		public int row;
		public int column;
		public int offset;
		
		public LocationInfo()
		{
		}
		
		public LocationInfo(int column, int row, int offset)
		{
			this.column = column;
			this.row = row;
			this.offset = offset;
		}
		
	}
}
