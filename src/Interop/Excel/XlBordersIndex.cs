namespace Quarelix.Core.Interop.Excel
{
	//
	// Summary:
	//     Specifies which border of a range or cell is meant.
	public enum XlBordersIndex
	{
	}
}
