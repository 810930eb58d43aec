/*
 * These tests run NorlaNixLog and NorlaNixCookie inside a real ASP.NET application domain. The
 * AspNetApplication fixture builds a temporary application root and hosts it once for the whole
 * test class. Each test sends a lambda to AspNetHost.Run, which sets up a fake request for a URL
 * and runs the lambda there. Results come back as object arrays and are asserted outside the
 * hosted domain.
 */
namespace NorlaNix.Core.Tests
{
  using System;
  using System.Globalization;
  using System.IO;
  using System.Linq;
  using System.Threading.Tasks;
  using System.Web;
  using System.Web.Hosting;
  using NorlaNix.Core.Log;
  using NorlaNix.Core.Web;
  using Xunit;

  // Lives in a hosted ASP.NET AppDomain and runs a job there inside a request to the given URL.
  public class AspNetHost : MarshalByRefObject
  {
    public object Run(string url, Func<object> job)
    {
      // A new HttpContext is set on every call, so each job starts with an empty request and
      // response cookie collection. The response body goes into a StringWriter that nobody reads.
      HttpContext.Current = new HttpContext(new HttpRequest("", url, ""), new HttpResponse(new StringWriter()));
      return job();
    }
  }

  // Makes a temporary application root holding bin/ and Config/NorlaNix.xml, and hosts it.
  public class AspNetApplication
  {
    /// <summary>
    /// This is a proxy to the AspNetHost living in the hosted domain; calls on it cross the domain
    /// boundary.
    /// </summary>
    public readonly AspNetHost Host;

    public AspNetApplication()
    {
      string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
      // A GUID in "N" format is 32 hex digits, so every fixture gets its own root folder.
      string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(Path.Combine(root, "bin"));
      Directory.CreateDirectory(Path.Combine(root, "Config"));
      // The hosted domain loads assemblies from the root's bin folder, so the test assemblies and
      // their dependencies must be copied there before the host is created.
      foreach (string file in Directory.GetFiles(baseDirectory, "*.dll"))
        File.Copy(file, Path.Combine(root, "bin", Path.GetFileName(file)));
      File.Copy(Path.Combine(baseDirectory, "Config", "NorlaNix.xml"), Path.Combine(root, "Config", "NorlaNix.xml"));
      // The virtual path "/" maps onto the temporary root, so request paths and the copied Config
      // folder resolve against it.
      Host = (AspNetHost)ApplicationHost.CreateApplicationHost(typeof(AspNetHost), "/", root);
    }
  }

  /// <summary>
  /// IClassFixture gives all tests in this class one shared AspNetApplication, and so one temporary
  /// root and one hosted domain.
  /// </summary>
  public class AspNetTests : IClassFixture<AspNetApplication>
  {
    private readonly AspNetHost host;

    public AspNetTests(AspNetApplication application)
    {
      host = application.Host;
    }

    [Fact]
    public void LogAppendsTimestampedLinesPerLevel()
    {
      // Log file names carry the day stamp, so the expected paths are built the same way. Logs is
      // deleted first so the line counts below start from zero.
      string day = DateTime.Today.ToString("yyyyMMdd");
      if (Directory.Exists("Logs"))
        Directory.Delete("Logs", true);

      host.Run("http://localhost/", () =>
      {
        NorlaNixLog.Verbose("first");
        NorlaNixLog.Verbose("second");
        NorlaNixLog.Warning("careful");
        try { throw new InvalidOperationException("broken"); }
        catch (Exception e) { NorlaNixLog.Exception(e); }
        return null;
      });

      string[] verbose = File.ReadAllLines("Logs/NorlaNix_" + day + "_Verbose.txt");
      Assert.Equal(2, verbose.Length);
      Assert.EndsWith(": first", verbose[0]);
      Assert.EndsWith(": second", verbose[1]);
      // Removing the ": first" suffix leaves the line's timestamp. It must parse as a time within
      // the last minute.
      Assert.True(DateTime.Parse(verbose[0].Substring(0, verbose[0].Length - ": first".Length)) > DateTime.Now.AddMinutes(-1));
      Assert.EndsWith(": careful", File.ReadAllText("Logs/NorlaNix_" + day + "_Warning.txt").Trim());
      string exception = File.ReadAllText("Logs/NorlaNix_" + day + "_Exception.txt");
      // The exception log is expected to hold the message in brackets. It must also hold a stack
      // trace whose frames name this test method, because the throw happens inside its lambda.
      Assert.Contains("[broken] - ", exception);
      Assert.Contains("LogAppendsTimestampedLinesPerLevel", exception);
    }

    [Fact]
    public void LogKeepsEveryLineOfConcurrentWrites()
    {
      string path = "Logs/NorlaNix_" + DateTime.Today.ToString("yyyyMMdd") + "_Warning.txt";
      Directory.CreateDirectory("Logs");
      File.Delete(path);

      // A thousand parallel Warning calls write to the same file, so lost or torn lines would show
      // up in the count below.
      host.Run("http://localhost/", () => { Parallel.For(0, 1000, i => NorlaNixLog.Warning("line " + i)); return null; });

      // Each line is cut from ": line " onward and the distinct tails are counted. That makes 1000
      // only if every message arrived intact.
      Assert.Equal(1000, File.ReadAllLines(path).Select(line => line.Substring(line.IndexOf(": line "))).Distinct().Count());
    }

    /// <summary>
    /// For a host name the cookie is expected to carry that domain. For localhost the domain is
    /// expected to stay null.
    /// </summary>
    [Theory]
    [InlineData("http://www.example.com/", "www.example.com")]
    [InlineData("http://localhost/", null)]
    public void SaveAppendsTheCookieWithValuesPathAndExpiry(string url, string domain)
    {
      object[] saved = (object[])host.Run(url, () =>
      {
        // The 60 lines up with the expiry check below, which allows 59 to 61 minutes from now.
        NorlaNixCookie cookie = new NorlaNixCookie("prefs", "", "/shop", 60);
        cookie.SetValue("size", 12);
        cookie.SetValue("name", "Ann");
        cookie.Save();
        // This reads the outgoing response cookie, which is what Save is expected to fill.
        HttpCookie sent = HttpContext.Current.Response.Cookies["prefs"];
        return new object[] { sent.Values["size"], sent.Values["name"], sent.Domain, sent.Path, sent.Expires };
      });

      // Cookie values travel as text, so the int 12 comes back as "12".
      Assert.Equal(new object[] { "12", "Ann", domain, "/shop" }, new[] { saved[0], saved[1], saved[2], saved[3] });
      Assert.InRange((DateTime)saved[4], DateTime.Now.AddMinutes(59), DateTime.Now.AddMinutes(61));
    }

    [Fact]
    public void GettersReadTheRequestCookieAsTypedValues()
    {
      object[] read = (object[])host.Run("http://localhost/", () =>
      {
        // The fake request has no cookies, so one is added to Request.Cookies before
        // NorlaNixCookie reads it.
        HttpCookie arrived = new HttpCookie("prefs");
        arrived.Values["s"] = "text";
        arrived.Values["i"] = "42";
        arrived.Values["m"] = "1.5";
        arrived.Values["de"] = "1,5";
        arrived.Values["b"] = "true";
        arrived.Values["t"] = "2026-12-18 10:30:00";
        arrived.Values["ts"] = "01:30:00";
        HttpContext.Current.Request.Cookies.Add(arrived);
        NorlaNixCookie cookie = new NorlaNixCookie("prefs");
        // "m" read with no culture expects a current culture that uses "." as its decimal mark.
        // "s" is not a number, so GetInt64 returns the given 9L and GetByte returns 0. The cookie
        // named "absent" does not exist, so its getters return 7 and 0f.
        return new object[]
        {
          cookie.GetString("s"), cookie.GetInt32("i"), cookie.GetDecimal("m"), cookie.GetDecimal("de", "de-DE"),
          cookie.GetDouble("de", CultureInfo.GetCultureInfo("de-DE")), cookie.GetBoolean("b"), cookie.GetDateTime("t"),
          cookie.GetTimeSpan("ts"), cookie.GetInt64("s", 9L), cookie.GetByte("s"), cookie.GetString("none", "fallback"),
          new NorlaNixCookie("absent").GetInt32("i", 7), new NorlaNixCookie("absent").GetFloat("i")
        };
      });

      Assert.Equal(new object[]
      {
        "text", 42, 1.5m, 1.5m, 1.5, true, new DateTime(2026, 12, 18, 10, 30, 0),
        new TimeSpan(1, 30, 0), 9L, (byte)0, "fallback", 7, 0f
      }, read);
    }
  }
}
