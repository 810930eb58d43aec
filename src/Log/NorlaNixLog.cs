/*
 * Appends timestamped lines to daily log files. Verbose, Warning and Exception first set the
 * thread-static FileName to the day plus a level suffix, then call Write, which relies on that
 * value, so a request logging on another thread cannot change it in between. On
 * every call Write reloads Config\NorlaNix.xml from the application root to find the log folder,
 * creates the folder if needed, and appends one line.
 */
namespace NorlaNix.Core.Log
{
  using NorlaNix.Core.Tools;
  using System;
  using System.Diagnostics;
  using System.IO;
  using System.Linq;
  using System.Web.Hosting;
  using System.Xml.Linq;

  public class NorlaNixLog
  {
    [ThreadStatic]
    private static string _fileName;

    // Serializes this application's writes, so that lines written at the same time do not overlap.
    private static readonly object _writeLock = new object();

    public static string FileName { get { return _fileName; } set { _fileName = value; } }

    private static string GetConfig(string key)
    {
      XDocument xDocument = XDocument.Load(HostingEnvironment.ApplicationPhysicalPath + @"\Config\NorlaNix.xml");
      XElement xResult = null;
      if (xDocument != null)
        xResult = (from item in xDocument.Root.Descendants("default")
                   select item.Element(key)).FirstOrDefault();

      // If no default element holds the key, the bracketed placeholder is returned in place of a
      // value.
      return (xResult != null) ? xResult.Value : string.Format("[default/{0}]", key);
    }

    private static void Write(string message)
    {
      // get log path
      string logPath = GetConfig("logPath");

      if (!Directory.Exists(logPath))
      {
        Directory.CreateDirectory(logPath);
      }

      // define log filename
      var fullName = logPath + @"NorlaNix_" + FileName;

      // message
      string msg = string.Format("{0}: {1}", DateTime.Now, message);

      // The file is shared for writing, so another process or application writing the same day's
      // file at the same time does not make this open fail.
      lock (_writeLock)
      using (FileStream stream = new FileStream(fullName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
      {
        using (StreamWriter writer = new StreamWriter(stream))
        {
          // OpenOrCreate starts at offset zero, so without this seek each write would overwrite
          // earlier lines instead of appending.
          writer.BaseStream.Seek(0, SeekOrigin.End);
          writer.WriteLine(msg);
        }
      }
    }

    // verbose
    public static void Verbose(string message)
    {
      FileName = DateTime.Today.ToString("yyyyMMdd") + "_Verbose.txt";
      Write(message);
    }

    // exception
    public static void Exception(Exception exception)
    {
      FileName = DateTime.Today.ToString("yyyyMMdd") + "_Exception.txt";
      // Only the message and stack trace are written; inner exceptions are not.
      Write(string.Format("[{0}] - {1}", exception.Message, exception.StackTrace));
    }

    // warning
    public static void Warning(string message)
    {
      FileName = DateTime.Today.ToString("yyyyMMdd") + "_Warning.txt";
      Write(message);
    }
  }
}
