namespace Quarelix.Core.Interop.Excel
{
	//
	// Summary:
	//     Specifies how blank cells are plotted on a chart.
	public enum XlDisplayBlanksAs
	{
	}
}
