namespace Quarelix.Core.Interop.Excel
{
	//
	// Summary:
	//     Specifies a background.
	public enum XlBackground
	{
		//
		// Summary:
		//     The background color is chosen automatically.
		xlBackgroundAutomatic = -4105,
		//
		// Summary:
		//     The background color is transparent.
		xlBackgroundTransparent = 2,
		//
		// Summary:
		//     The background color is opaque.
		xlBackgroundOpaque = 3
	}
}
