namespace Quarelix.Core.Interop.Excel
{
	//
	// Summary:
	//     Specifies the type of a conditional format.
	public enum XlFormatConditionType
	{
	}
}
