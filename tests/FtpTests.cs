/*
 * These tests run NorlaNixFtpClient against a real FTP server started by the FtpServer fixture,
 * which is shared by the whole class. Each test either prepares files directly under server.Root
 * and checks them through the client, or acts through the client and checks the folder on disk.
 * Every test instance gets its own temporary local file.
 */
namespace NorlaNix.Core.Tests
{
  using System;
  using System.Diagnostics;
  using System.IO;
  using System.Linq;
  using System.Net;
  using System.Net.Sockets;
  using System.Threading;
  using NorlaNix.Core.Ftp;
  using Xunit;

  // Starts Debian's pyftpdlib on 127.0.0.1 on a free port, serving a fresh temporary folder.
  public class FtpServer : IDisposable
  {
    public readonly string Root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
    public readonly int Port;
    private readonly Process process;

    public FtpServer()
    {
      // Binding port 0 lets the system pick a free port. The listener is stopped so the server
      // process can bind that port.
      TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
      listener.Start();
      Port = ((IPEndPoint)listener.LocalEndpoint).Port;
      listener.Stop();
      // -w allows writes, -u and -P set the only login, and -d serves Root.
      process = Process.Start(new ProcessStartInfo("/usr/bin/python3",
        string.Format("-m pyftpdlib -i 127.0.0.1 -p {0} -w -u tester -P secret -d {1}", Port, Root)) { UseShellExecute = false, RedirectStandardError = true });
      // Standard error is redirected, so it is read in the background to keep the pipe from
      // filling up.
      process.BeginErrorReadLine();
      // The loop polls for a connection every 100 ms. The failure on the 101st try is rethrown, so
      // a server that never starts fails the fixture after about ten seconds.
      for (int i = 0; ; i++)
      {
        try { using (new TcpClient("127.0.0.1", Port)) return; }
        catch (SocketException) { if (i == 100) throw; Thread.Sleep(100); }
      }
    }

    public NorlaNixFtpClient Client()
    {
      return new NorlaNixFtpClient("127.0.0.1", Port, "tester", "secret");
    }

    public void Dispose()
    {
      // The process is ended and awaited before Root is deleted, so the server holds no files in
      // it.
      process.Kill();
      process.WaitForExit();
      Directory.Delete(Root, true);
    }
  }

  public class FtpTests : IClassFixture<FtpServer>
  {
    private readonly FtpServer server;
    private readonly NorlaNixFtpClient ftp;
    private readonly string local = Path.GetTempFileName();

    public FtpTests(FtpServer server)
    {
      this.server = server;
      ftp = server.Client();
    }

    private static byte[] Bytes(int count)
    {
      byte[] bytes = new byte[count];
      // The generator is seeded with the count, so equal counts give equal bytes.
      new Random(count).NextBytes(bytes);
      return bytes;
    }

    [Fact]
    public void GetListGivesFilesWithSizeAndFolders()
    {
      string folder = Directory.CreateDirectory(Path.Combine(server.Root, "list")).FullName;
      File.WriteAllBytes(Path.Combine(folder, "a file.txt"), Bytes(1234));
      Directory.CreateDirectory(Path.Combine(folder, "sub"));

      NorlaNixFtpClientFile[] files = ftp.GetList("/list");

      // Exactly two entries are expected, the file and the subfolder. The name with a space must
      // come through whole.
      Assert.Equal(2, files.Length);
      NorlaNixFtpClientFile file = files.Single(f => f.Name == "a file.txt");
      Assert.False(file.IsDirectory);
      Assert.Equal(1234, file.Size);
      Assert.True(files.Single(f => f.Name == "sub").IsDirectory);
    }

    [Fact]
    public void DownloadWritesTheServerFileLargerThanABlock()
    {
      byte[] bytes = Bytes(300000);
      File.WriteAllBytes(Path.Combine(server.Root, "down.bin"), bytes);
      // The local file starts 100 bytes longer than the download, so the full-array comparison
      // also checks that the old tail was cut off.
      File.WriteAllBytes(local, Bytes(300100));

      ftp.Download("/", "down.bin", local);

      Assert.Equal(bytes, File.ReadAllBytes(local));
    }

    [Fact]
    public void UploadPutsTheLocalFileOnTheServer()
    {
      byte[] bytes = Bytes(300001);
      File.WriteAllBytes(local, bytes);

      ftp.Upload("/", "up.bin", local);

      Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(server.Root, "up.bin")));
    }

    [Fact]
    public void DeleteRemovesTheFile()
    {
      string path = Path.Combine(server.Root, "gone.txt");
      File.WriteAllText(path, "x");

      ftp.Delete("/", "gone.txt");

      Assert.False(File.Exists(path));
    }

    [Fact]
    public void MakeDirectoryAndRemoveDirectory()
    {
      string path = Path.Combine(server.Root, "made");

      ftp.MakeDirectory("/made");
      Assert.True(Directory.Exists(path));

      ftp.RemoveDirectory("/made");
      Assert.False(Directory.Exists(path));
    }

    [Fact]
    public void DownloadOfAnUnlistedNameThrowsAndLeavesTheDestinationUnopened()
    {
      bool opened = false;
      // This overload takes a factory for the destination stream. The missing name must throw
      // before the factory is called.
      Assert.Throws<InvalidOperationException>(() => ftp.Download("/", "missing.bin", () => { opened = true; return new MemoryStream(); }));
      Assert.False(opened);
    }

    [Fact]
    public void UploadOfAMissingLocalFileThrowsBeforeSending()
    {
      // The missing local file must throw FileNotFoundException, and no file may appear on the
      // server.
      Assert.Throws<FileNotFoundException>(() => ftp.Upload("/", "never.bin", local + ".missing"));
      Assert.False(File.Exists(Path.Combine(server.Root, "never.bin")));
    }

    [Fact]
    public void DeleteOfAMissingFileThrowsWebException()
    {
      // The server's error reply for a missing file is expected to surface as a WebException.
      Assert.Throws<WebException>(() => ftp.Delete("/", "missing.txt"));
    }
  }
}
