namespace Quarelix.Core.Interop.Excel
{
	//
	// Summary:
	//     Specifies the operator of a conditional format.
	public enum XlFormatConditionOperator
	{
	}
}
