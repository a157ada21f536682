namespace Quarelix.Core.Interop.Excel
{
	//
	// Summary:
	//     Specifies whether a chart's data series are in rows or columns.
	public enum XlRowCol
	{
	}
}
