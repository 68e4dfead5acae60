/*
 * Fluent builders that fill in an outgoing HttpRequestMessage with authorization, extra headers
 * and a body. Each one changes the given message in place and returns it, so calls chain after a
 * StringExtensions factory and before a send. Each content setter replaces Content, so only the
 * last one applied is sent.
 */
using System.Linq;

using Newtonsoft.Json;

namespace ZenleZa.WebServices.Extensions.Http;

public static class HttpRequestMessageExtensions
{
    public static HttpRequestMessage WithBasicAuthorization(
        this HttpRequestMessage httpRequestMessage,
        string username,
        string password)
    {
        // Builds the Basic token as the base64 of the UTF-8 string 'username:password'; for
        // example, 'a' and 'b' give 'a:b', which encodes to 'YTpi'.
        var plaintextAuthToken = username + ":" + password;
        var encodedAuthToken = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(plaintextAuthToken));
        // Setting the property replaces any Authorization value set before.
        httpRequestMessage.Headers.Authorization = new(AuthorizationSchemas.Basic, encodedAuthToken);
        
        return httpRequestMessage;
    }

    public static HttpRequestMessage WithBearerAuthorization(this HttpRequestMessage httpRequestMessage, string token)
    {
        httpRequestMessage.Headers.Authorization = new(AuthorizationSchemas.Bearer, token);

        return httpRequestMessage;
    }

    public static HttpRequestMessage WithWrapAuthorization(this HttpRequestMessage httpRequestMessage, string token)
    {
        httpRequestMessage.Headers.Authorization = new(AuthorizationSchemas.Wrap, token);

        return httpRequestMessage;
    }
        
    public static HttpRequestMessage WithStsAuthorization(
        this HttpRequestMessage httpRequestMessage,
        string token)
    {
        // Unlike the methods above, this adds the token as the whole header value, with no scheme
        // in front.
        httpRequestMessage.Headers.Add(
            Headers.Authorization,
             token);

        return httpRequestMessage;
    }
    
    public static HttpRequestMessage WithUserAgent(this HttpRequestMessage httpRequestMessage, string userAgent)
    {
        httpRequestMessage.Headers.Add(Headers.UserAgent, userAgent);

        return httpRequestMessage;
    }
    
    public static HttpRequestMessage WithFunctionsKey(this HttpRequestMessage httpRequestMessage, string key)
    {
        httpRequestMessage.Headers.Add(Headers.FunctionsKey, key);

        return httpRequestMessage;
    }

    public static HttpRequestMessage WithJsonContent<TContent>(
        this HttpRequestMessage httpRequestMessage,
        TContent content,
        JsonSerializerSettings settings = null)
        where TContent : class
    {
        // Null settings make Newtonsoft use its defaults; the body is sent as UTF-8.
        var stringContent = new StringContent(
            JsonConvert.SerializeObject(
                content,
                settings),
            System.Text.Encoding.UTF8,
            MimeTypes.ApplicationJson);
        
        httpRequestMessage.Content = stringContent;

        return httpRequestMessage;
    }

    public static HttpRequestMessage WithStringContent(this HttpRequestMessage httpRequestMessage, string content)
    {
        var stringContent = new StringContent(content, System.Text.Encoding.UTF8, MimeTypes.TextPlain);

        httpRequestMessage.Content = stringContent;

        return httpRequestMessage;
    }
    
    public static HttpRequestMessage WithFormUrlEncodedContent(this HttpRequestMessage httpRequestMessage, System.Collections.Specialized.NameValueCollection content)
    {
        // Null keys and keys with null values are dropped. A key added several times yields its
        // values joined by commas, so a=1 and a=2 become the single pair a=1,2.
        var dictionary = content
            .AllKeys
            .Where(key => key is not null && content[key] is not null)
            .Select(key => new KeyValuePair<string, string>(key, content[key]));
        
        // The lazy query is enumerated here, when the content bytes are built.
        var formUrlEncodedContent = new FormUrlEncodedContent(dictionary);

        httpRequestMessage.Content = formUrlEncodedContent;

        return httpRequestMessage;
    }

    public static HttpRequestMessage WithFormUrlEncodedContent(this HttpRequestMessage httpRequestMessage, IEnumerable<KeyValuePair<string, string>> content)
    {
        // Pairs are sent in the given order, and duplicate keys are kept as separate pairs.
        var formUrlEncodedContent = new FormUrlEncodedContent(content);

        httpRequestMessage.Content = formUrlEncodedContent;

        return httpRequestMessage;
    }
}
