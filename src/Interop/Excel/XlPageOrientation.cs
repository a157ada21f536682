namespace Quarelix.Core.Interop.Excel
{
	//
	// Summary:
	//     Specifies the page orientation for printing.
	public enum XlPageOrientation
	{
	}
}
