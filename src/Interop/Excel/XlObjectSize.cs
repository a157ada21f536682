namespace Quarelix.Core.Interop.Excel
{
	//
	// Summary:
	//     Specifies how a chart is scaled on a printed page.
	public enum XlObjectSize
	{
	}
}
