namespace Quarelix.Core.Interop.Excel
{
	//
	// Summary:
	//     Specifies a border weight.
	public enum XlBorderWeight
	{
		//
		// Summary:
		//     Thickness value of 2.0.
		xlMedium = -4138,
		//
		// Summary:
		//     Thickness value of 0.1.
		xlHairline = 1,
		//
		// Summary:
		//     Thickness value of 1.0.
		xlThin = 2,
		//
		// Summary:
		//     Thickness value of 3.0.
		xlThick = 4
	}
}
