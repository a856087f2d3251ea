namespace Security.Tests
{
	/// <summary>The SharePoint stand-in started by .ci/servers/16-sharepoint.sh.</summary>
	internal static class SharePointSite
	{
		public const string Url = "http://127.0.0.1:10810/";
		public const string User = "alice";
		public const string Password = "alice-pw";
	}
}
