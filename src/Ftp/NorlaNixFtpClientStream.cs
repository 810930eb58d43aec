/*
 * A one-way Stream over an FTP transfer. Made from a download's response it reads the response's
 * stream; made from an upload's request it writes the request's stream. Length is the size handed
 * in. Disposing it closes the inner stream and then the response; for an upload it first gets the
 * server's response, which completes the transfer.
 */
namespace NorlaNix.Core.Ftp
{
  using System;
  using System.IO;
  using System.Net;

  public class NorlaNixFtpClientStream : Stream
  {
    private FtpWebRequest _request;

    private FtpWebResponse _response;

    private Stream _stream;

    private long _length;

    public NorlaNixFtpClientStream(FtpWebResponse response, long length)
    {
      this._response = response;
      this._stream = response.GetResponseStream();
      this._length = length;
    }

    public NorlaNixFtpClientStream(FtpWebRequest request, long length)
    {
      this._request = request;
      this._stream = request.GetRequestStream();
      this._length = length;
    }

    public override bool CanRead
    {
      get { return _request == null; }
    }

    public override bool CanSeek
    {
      get { return false; }
    }

    public override bool CanWrite
    {
      get { return _request != null; }
    }

    public override long Length
    {
      get { return _length; }
    }

    public override long Position
    {
      get { throw new NotSupportedException(); }
      set { throw new NotSupportedException(); }
    }

    public override void Flush()
    {
      _stream.Flush();
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
      return _stream.Read(buffer, offset, count);
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
      _stream.Write(buffer, offset, count);
    }

    public override long Seek(long offset, SeekOrigin origin)
    {
      throw new NotSupportedException();
    }

    public override void SetLength(long value)
    {
      throw new NotSupportedException();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        _stream.Close();
        if (_request != null)
          _response = (FtpWebResponse)_request.GetResponse();
        _response.Close();
      }
      base.Dispose(disposing);
    }
  }
}
