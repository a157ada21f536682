namespace Quarelix.Core.Interop.Excel
{
	//
	// Summary:
	//     Specifies where comments are printed.
	public enum XlPrintLocation
	{
	}
}
