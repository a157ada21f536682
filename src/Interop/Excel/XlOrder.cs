namespace Quarelix.Core.Interop.Excel
{
	//
	// Summary:
	//     Specifies the order in which pages are numbered when printed.
	public enum XlOrder
	{
	}
}
