namespace App.Collections
{
internal partial class LookupRegistry
{
/// <summary>
/// Static, so shared by every instance; null until assigned.
/// </summary>
private static KeyValueMap< string, KeyValueMap< string, string>> lookups;
private KeyValueMap< string, string> entries = new KeyValueMap< string, string>();
/// <summary>
/// Private, so only LookupRegistry's own code can create instances.
/// </summary>
private LookupRegistry()
{}
}

}
