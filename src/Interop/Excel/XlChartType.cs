namespace Quarelix.Core.Interop.Excel
{
	//
	// Summary:
	//     Specifies the type of a chart.
	public enum XlChartType
	{
	}
}
