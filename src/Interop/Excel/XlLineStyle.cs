namespace Quarelix.Core.Interop.Excel
{
	//
	// Summary:
	//     Specifies the line style of a border.
	public enum XlLineStyle
	{
	}
}
