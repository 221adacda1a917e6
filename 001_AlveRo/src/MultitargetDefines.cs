namespace AlveRo;

public static class MultitargetDefines
{
	/// <summary>
	/// The name this library is built under, for pack URIs of its resources.
	/// </summary>
	public static string GetAlveRoAssemblyName()
	{
		return typeof(MultitargetDefines).Assembly.GetName().Name;
	}
}
