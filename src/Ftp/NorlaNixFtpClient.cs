/*
 * Works with an FTP server through FtpWebRequest. Every operation builds a new request with
 * GetRequest from the stored server, port, credentials and SSL flag. KeepAlive is off, so the
 * control connection closes after each request. Listings are parsed from Unix-style lines into
 * NorlaNixFtpClientFile entries. A download first lists its folder to learn the file size, then
 * wraps the response in NorlaNixFtpClientStream, while an upload wraps the request. CopyStream
 * moves data between two openers in fixed blocks and disposes both.
 */
namespace NorlaNix.Core.Ftp
{
  using System;
  using System.IO;
  using System.Net;
  using System.Text.RegularExpressions;
  using System.Collections.Generic;
  using System.Linq;

  public class NorlaNixFtpClient
  {
    /// <summary>
    /// Server Address - IP or FQDN
    /// </summary>
    private string _server;

    /// <summary>
    /// Port Number
    /// </summary>
    private int _port;

    /// <summary>
    /// UserName
    /// </summary>
    private string _username;

    /// <summary>
    /// Password
    /// </summary>
    private string _password;

    /// <summary>
    /// Enable secure socket layer
    /// </summary>
    private bool _enableSSL;

    /// <summary>
    /// BlockSize
    /// </summary>
    private int _blocksize = 1024 * 256;

    public NorlaNixFtpClient(string server, int port, string username, string password, bool enableSSL = false)
    {
      this._server = server;
      this._port = port;
      this._username = username;
      this._password = password;
      this._enableSSL = enableSSL;
    }

    /// <summary>
    /// Lists the files and directories of a path
    /// </summary>
    /// <param name="path">Required Path</param>
    /// <returns>List of files and directories</returns>
    public NorlaNixFtpClientFile[] GetList(string path)
    {
      FtpWebRequest request = GetRequest(path, string.Empty);
      request.Method = WebRequestMethods.Ftp.ListDirectoryDetails;
      request.KeepAlive = false;

      string data;
      using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
        using (Stream responseStream = response.GetResponseStream())
          using (StreamReader reader = new StreamReader(responseStream))
            data = reader.ReadToEnd();

      // Group 1 is d or -, group 3 the size, group 4 the month and day with an optional year,
      // group 5 an optional time, and group 6 the name. For example, drwxr-xr-x 2 u g 4096 Jan 5
      // 10:30 docs gives a directory named docs of size 4096. Multiline makes ^ and $ apply to
      // each line, and the trailing \s? absorbs the carriage return of CRLF endings. Lines that do
      // not match, such as a total line or a Windows-style listing, are skipped.
      Regex regex = new Regex(@"^([d-])([rwxt-]{3}){3}\s+\d{1,}\s+.*?(\d{1,})\s+(\w+\s+\d{1,2}\s+(?:\d{4})?)(\d{1,2}:\d{2})?\s+(.+?)\s?$",
                                      RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace);

      List<NorlaNixFtpClientFile> files = new List<NorlaNixFtpClientFile>();
      foreach (Match m in regex.Matches(data))
      {
        files.Add(new NorlaNixFtpClientFile()
        {
          Name = m.Groups[6].Value,
          IsDirectory = m.Groups[1].Value == "d",
          Size = Convert.ToInt64(m.Groups[3].Value),                    
        });
      }

      return files.ToArray();
    }

    /// <summary>
    /// Download a file
    /// </summary>
    /// <param name="path">Required Path</param>
    /// <param name="file">File to download</param>
    /// <param name="destFile">Destination path+file to write</param>
    public void Download(string path, string file, string destFile)
    {
      Download(path, file, () => File.Create(destFile));
    }

    /// <summary>
    /// Download a file
    /// </summary>
    /// <param name="path">Required Path</param>
    /// <param name="file">File to download</param>
    /// <param name="destOpener">Destination stream opener</param>
    public void Download(string path, string file, Func<Stream> destOpener)
    {
      // CopyStream opens the download before the destination, so a failed listing or request
      // leaves the destination unopened.
      CopyStream(() => GetDownloadStream(path, file), destOpener);
    }

    /// <summary>
    /// Download a file and returns the output stream
    /// </summary>
    /// <param name="path">Required Path</param>
    /// <param name="file">File to download</param>
    /// <returns>Stream</returns>
    public Stream GetDownloadStream(string path, string file)
    {
      // First throws InvalidOperationException when no parsed entry's name equals file exactly,
      // including when the listing format does not match.
      long total = GetList(path).First(f => f.Name == file).Size;
      FtpWebRequest request = GetRequest(path, file);
      request.UseBinary = true;
      request.KeepAlive = false;
      request.Method = WebRequestMethods.Ftp.DownloadFile;

      FtpWebResponse response = (FtpWebResponse)request.GetResponse();
      // Disposing the returned stream is left to the caller; CopyStream does this through its
      // using block.
      return new NorlaNixFtpClientStream(response, total);
    }

    /// <summary>
    /// Upload a file
    /// </summary>
    /// <param name="path">Required Path</param>
    /// <param name="file">File to upload</param>
    /// <param name="sourceFile">Source path+file to read from</param>
    public void Upload(string path, string file, string sourceFile)
    {
      Upload(path, file, () => File.OpenRead(sourceFile));
    }

    public void Upload(string path, string file, Func<Stream> sourceOpener)
    {
      // The source is opened before the upload request, so a missing local file fails before
      // anything is sent.
      CopyStream(sourceOpener, () => GetUploadStream(path, file));
    }

    public Stream GetUploadStream(string path, string file)
    {
      FtpWebRequest request = GetRequest(path, file);
      request.UseBinary = true;
      request.KeepAlive = false;
      request.Method = WebRequestMethods.Ftp.UploadFile;

      // No listing is made for uploads, so 0 is passed where downloads pass the file size.
      return new NorlaNixFtpClientStream(request, 0);
    }

    /// <summary>
    /// Delete a file
    /// </summary>
    /// <param name="path">Required Path</param>
    /// <param name="file">File to delete</param>
    public void Delete(string path, string file)
    {
      FtpWebRequest request = GetRequest(path, file);
      request.UseBinary = true;
      request.KeepAlive = false;
      request.Method = WebRequestMethods.Ftp.DeleteFile;

      // GetResponse sends the command, and a failure status from the server surfaces as a
      // WebException.
      request.GetResponse().Close();
    }

    /// <summary>
    /// Make Directory
    /// </summary>
    /// <param name="path">Required Path</param>
    public void MakeDirectory(string path)
    {
      // An empty file name makes GetRequest end the URI with a slash, so the path itself names the
      // directory.
      FtpWebRequest request = GetRequest(path, "");
      request.UseBinary = true;
      request.KeepAlive = false;
      request.Method = WebRequestMethods.Ftp.MakeDirectory;

      request.GetResponse().Close();
    }

    /// <summary>
    /// Removes a directory
    /// </summary>
    /// <param name="path">Required Path</param>
    public void RemoveDirectory(string path)
    {
      FtpWebRequest request = GetRequest(path, "");
      request.UseBinary = true;
      request.KeepAlive = false;
      request.Method = WebRequestMethods.Ftp.RemoveDirectory;

      request.GetResponse().Close();
    }

    /// <summary>
    /// FTP FtpWebRequest
    /// </summary>
    /// <param name="path">Required Path</param>
    /// <param name="file">File or Directory Name</param>
    private FtpWebRequest GetRequest(string path, string file)
    {
      // validate path and file.
      if (!path.StartsWith("/"))
      {
        path = "/" + path;
      }

      // Neither path nor file may be null; an empty file becomes a single slash.
      if (!file.StartsWith("/"))
      {
        file = "/" + file;
      }

      // strip last slash of the path.
      if (path.Length > 1 && path.EndsWith("/"))
      {
        path = path.Substring(0, path.Length - 1);
      }

      FtpWebRequest request = (FtpWebRequest)WebRequest.Create("ftp://" + _server + ":" + _port + path + file);
      request.EnableSsl = _enableSSL;
      request.Credentials = new NetworkCredential(_username, _password);

      return request;
    }

    private void CopyStream(Func<Stream> sourceOpener, Func<Stream> destOpener)
    {
      using (Stream ftpStream = sourceOpener())
      using (Stream fileStream = destOpener())
      {
        // The buffer holds 262144 bytes, so a 300000-byte file is copied as one full block and one
        // block of 37856 bytes.
        byte[] buffer = new byte[_blocksize];
        int read;

        // Read returning 0 marks the end of the source, and only the bytes actually read are
        // written, because a read may fill less than the buffer.
        while ((read = ftpStream.Read(buffer, 0, buffer.Length)) > 0)
        {
          fileStream.Write(buffer, 0, read);
        }
      }
    }
  }
}
