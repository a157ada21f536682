namespace Quarelix.Core.Interop.Excel
{
	//
	// Summary:
	//     Specifies the operator of a text conditional format.
	public enum XlContainsOperator
	{
	}
}
