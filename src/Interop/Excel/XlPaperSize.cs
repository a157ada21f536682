namespace Quarelix.Core.Interop.Excel
{
	//
	// Summary:
	//     Specifies the paper size for printing.
	public enum XlPaperSize
	{
	}
}
