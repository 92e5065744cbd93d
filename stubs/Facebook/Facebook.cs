// Stand-in for the Facebook C# SDK (not served here) and for Facebook's sign-in and Graph service (Service below).
// Sign-in approves at once as the phone's user; the service answers only the tokens that it issued.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace Facebook
{
    public class FacebookClient
    {
        private readonly string m_accessToken;

        public FacebookClient() { }

        public FacebookClient(string accessToken) { m_accessToken = accessToken; }

        public event EventHandler<FacebookApiEventArgs> GetCompleted, PostCompleted;

        public Uri GetLoginUrl(object parameters) =>
            new Uri(Service.Dialog + "?" + string.Join("&", Service.Fields(parameters).Select(f => f.Key + "=" + Uri.EscapeDataString(f.Value))));

        public bool TryParseOAuthCallbackUrl(Uri url, out FacebookOAuthResult result)
        {
            var fields = HttpUtility.ParseQueryString(url.Query.TrimStart('?') + "&" + url.Fragment.TrimStart('#'));
            result = fields["access_token"] != null || fields["error"] != null ? new FacebookOAuthResult { AccessToken = fields["access_token"] } : null;
            return result != null;
        }

        public Task<object> GetTaskAsync(string path)
        {
            FacebookApiEventArgs e = Service.Answer(m_accessToken, path, null);
            GetCompleted?.Invoke(this, e);
            // The task here always completes at once and carries no exception, so a failed call
            // yields null, whereas the SDK's task would fault with the error.
            return Task.FromResult(e.GetResultData());
        }

        /// <summary>
        /// PostCompleted fires synchronously before PostAsync returns, unlike the SDK, which raises
        /// it after the request finishes.
        /// </summary>
        public void PostAsync(string path, object parameters) => PostCompleted?.Invoke(this, Service.Answer(m_accessToken, path, parameters));
    }

    public class FacebookApiEventArgs : EventArgs
    {
        private readonly object m_result;

        internal FacebookApiEventArgs(Exception error, object result)
        {
            Error = error;
            m_result = result;
        }

        public Exception Error { get; }

        public object GetResultData() => m_result;
    }

    public class FacebookOAuthResult
    {
        public string AccessToken { get; internal set; }
        public bool IsSuccess => AccessToken != null;
    }

    // Facebook's side: the login dialog and the Graph API.
    internal static class Service
    {
        internal const string Dialog = "https://www.facebook.example/dialog/oauth";
        private static int s_posts;

        internal static IEnumerable<KeyValuePair<string, string>> Fields(object parameters) =>
            parameters.GetType().GetProperties().Select(p => new KeyValuePair<string, string>(p.Name, Convert.ToString(p.GetValue(parameters))));

        private static string Hash(string text) => BitConverter.ToUInt64(SHA256.HashData(Encoding.UTF8.GetBytes("facebook stand-in " + text))).ToString();

        private static string Token(string user) => user + "." + Hash("token " + user);

        // A page that the phone's browser opens: the login dialog approves at once and lands on redirect_uri with a token.
        internal static Uri Open(Uri url) => url.GetLeftPart(UriPartial.Path) != Dialog ? url
            : new Uri(HttpUtility.ParseQueryString(url.Query)["redirect_uri"] + "#access_token=" + Uri.EscapeDataString(Token(Environment.UserName)) + "&expires_in=5183999");

        // A Graph API call: GET me, or POST to me/feed.
        internal static FacebookApiEventArgs Answer(string accessToken, string path, object parameters)
        {
            string user = accessToken?.Substring(0, Math.Max(0, accessToken.LastIndexOf('.')));
            if (accessToken == null || accessToken != Token(user))
            {
                return new FacebookApiEventArgs(new Exception("(OAuthException - #190) Invalid OAuth access token."), null);
            }
            if (path == "me" && parameters == null)
            {
                return new FacebookApiEventArgs(null, new Dictionary<string, object> { ["id"] = Hash("id " + user), ["name"] = user });
            }
            if (path == "me/feed" && parameters != null)
            {
                Report.Line("facebook", "post by " + user + ":", string.Join(", ", Fields(parameters).Select(f => f.Key + "=" + f.Value)));
                return new FacebookApiEventArgs(null, new Dictionary<string, object> { ["id"] = Hash("id " + user) + "_" + ++s_posts });
            }
            return new FacebookApiEventArgs(new Exception("(GraphMethodException - #100) Unsupported request: " + path), null);
        }
    }
}
