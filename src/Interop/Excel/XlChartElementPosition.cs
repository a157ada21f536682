namespace Quarelix.Core.Interop.Excel
{
	//
	// Summary:
	//     Specifies how an element is permitted to overlap the chart area.
	public enum XlChartElementPosition
	{
		//
		// Summary:
		//     The element is permitted to overlap the chart area.
		xlChartElementPositionAutomatic = -4105,
		//
		// Summary:
		//     The element is not permitted to overlap the chart area.
		xlChartElementPositionCustom = -4114
	}
}
