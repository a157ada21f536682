namespace Quarelix.Core.Interop.Excel
{
	//
	// Summary:
	//     Specifies the type of a sheet.
	public enum XlSheetType
	{
	}
}
