/*
 * One entry of a folder listing from NorlaNixFtpClient.GetList: a file or a directory, with the
 * size the server gives for it.
 */
namespace NorlaNix.Core.Ftp
{
  public class NorlaNixFtpClientFile
  {
    public string Name { get; set; }

    public bool IsDirectory { get; set; }

    public long Size { get; set; }
  }
}
