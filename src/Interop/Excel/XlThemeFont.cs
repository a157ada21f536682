namespace Quarelix.Core.Interop.Excel
{
	//
	// Summary:
	//     Specifies a theme font.
	public enum XlThemeFont
	{
	}
}
