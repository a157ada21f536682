namespace Quarelix.Core.Interop.Excel
{
	//
	// Summary:
	//     Specifies the shape of bar or column data series markers.
	public enum XlBarShape
	{
		//
		// Summary:
		//     Marker is a box. This,
		//     Microsoft.Office.Interop.Excel.XlBarShape.xlBox, is the default value.The value
		//     for this constant is 0.
		xlBox = 0,
		//
		// Summary:
		//     Markers are cones with bases at value zero and points at
		//     the maximum chart value.The value for this constant is 5.
		xlConeToMax = 5,
		//
		// Summary:
		//     Markers are cones with bases at value zero and points at
		//     data points. The value for this constant is 4.
		xlConeToPoint = 4,
		//
		// Summary:
		//     Markers are cylinders.The value for this constant is 3.
		xlCylinder = 3,
		//
		// Summary:
		//     Markers are pyramids with bases at value zero and points
		//     at the maximum chart value.The value for this constant is 2.
		xlPyramidToMax = 2,
		//
		// Summary:
		//     Markers are pyramids with bases at value zero and points
		//     at data points.The value for this constant is 1.
		xlPyramidToPoint = 1
	}
}
