namespace Quarelix.Core.Interop.Excel
{
	//
	// Summary:
	//     Specifies a theme color.
	public enum XlThemeColor
	{
	}
}
