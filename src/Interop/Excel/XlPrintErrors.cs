namespace Quarelix.Core.Interop.Excel
{
	//
	// Summary:
	//     Specifies how cell errors are printed.
	public enum XlPrintErrors
	{
	}
}
