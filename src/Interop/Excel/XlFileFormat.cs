namespace Quarelix.Core.Interop.Excel
{
	//
	// Summary:
	//     Specifies the file format of a workbook.
	public enum XlFileFormat
	{
	}
}
