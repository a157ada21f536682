namespace Quarelix.Core.Interop.Excel
{
	//
	// Summary:
	//     Specifies the platform on which a text file originated.
	public enum XlPlatform
	{
	}
}
