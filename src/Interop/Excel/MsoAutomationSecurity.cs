namespace Quarelix.Core.Interop.Excel
{
	//
	// Summary:
	//     Specifies constants for automation security.
	public enum MsoAutomationSecurity
	{
		//
		// Summary:
		//     Indicates to Excel macros are enabled on program startup.
		msoAutomationSecurityLow = 1,
		//
		// Summary:
		//     Indicates Excel conforms to the client's security.
		msoAutomationSecurityByUI = 2,
		//
		// Summary:
		//     Indicates to Excel that macros must be disabled at startup.
		msoAutomationSecurityForceDisable = 3
	}
}
