// Stand-in for SoftwareKobo.Net (WebUtility.UrlEncode, called by ThreadCloud.cs), handing on to System.Net.WebUtility.
namespace SoftwareKobo.Net
{
    public static class WebUtility
    {
        public static string UrlEncode(string value)
        {
            return global::System.Net.WebUtility.UrlEncode(value);
        }
    }
}
