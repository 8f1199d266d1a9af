/// <summary>
/// Enumerates store and platform kinds, with Unknown first so it takes the default value 0.
/// </summary>
public enum StoreType
{
        Unknown,
	Mac,
	iOS,
	Google,
	Amazon,
	Samsung,
	WindowsPhone,
	Windows8,
	WebPlayer,
	WindowsStandalone,
	LinuxStandartalone,
	Tizen
}
