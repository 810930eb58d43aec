<%@ WebHandler Language="C#" Class="CookieHandler" %>
/*
 * Example handler: a request with ?name=value saves each value into the cookie "example" and logs
 * a line; every request shows the values of the cookie it brought, read back through typed getters.
 */
using System.Web;
using NorlaNix.Core.Log;
using NorlaNix.Core.Web;

public class CookieHandler : IHttpHandler
{
    public bool IsReusable
    {
        get { return false; }
    }

    public void ProcessRequest(HttpContext context)
    {
        context.Response.ContentType = "text/plain";
        NorlaNixCookie cookie = new NorlaNixCookie("example", expirationMinutes: 60);
        if (context.Request.QueryString.Count > 0)
        {
            foreach (string key in context.Request.QueryString)
                cookie.SetValue(key, context.Request.QueryString[key]);
            cookie.Save();
            NorlaNixLog.Verbose("Saved " + context.Request.QueryString);
        }

        HttpCookie arrived = context.Request.Cookies["example"];
        if (arrived == null)
            return;
        foreach (string key in arrived.Values)
            context.Response.Write(string.Format("{0}: string {1}, int {2}, decimal {3}, bool {4}\n",
                key, cookie.GetString(key), cookie.GetInt32(key), cookie.GetDecimal(key, -1m), cookie.GetBoolean(key)));
    }
}
