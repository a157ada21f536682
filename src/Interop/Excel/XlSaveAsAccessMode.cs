namespace Quarelix.Core.Interop.Excel
{
	//
	// Summary:
	//     Specifies the access mode of a workbook saved with SaveAs.
	public enum XlSaveAsAccessMode
	{
	}
}
