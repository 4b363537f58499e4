/*
 * Hosts the Web_Application site in an ASP.NET application domain. The test first fetches the
 * form, then posts a multipart upload of a 1-bit BMP together with the form's state fields. It
 * expects an ERROR answer and checks that a file of the same name at the drive root is left
 * untouched.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Hosting;
using Xunit;

namespace Welsavex.Tests
{
  /// <summary>
  /// Runs the web page's requests inside an ASP.NET application domain rooted at Web_Application.
  /// </summary>
  public class WebPageHost : MarshalByRefObject
  {
    /// <summary>
    /// A null body sends a GET. Otherwise the body is POSTed. Either way, the response text is
    /// collected in a StringWriter and returned.
    /// </summary>
    public string Request(string page, byte[] body, string contentType)
    {
      var output = new StringWriter();
      HttpRuntime.ProcessRequest(body == null ? new SimpleWorkerRequest(page, "", output) : new PostRequest(page, output, body, contentType));
      return output.ToString();
    }

    /// <summary>
    /// The whole body is supplied up front, and the Content-Type and Content-Length headers are
    /// answered from it. All other headers fall back to the base request.
    /// </summary>
    private class PostRequest : SimpleWorkerRequest
    {
      private readonly byte[] _body;
      private readonly string _contentType;

      public PostRequest(string page, TextWriter output, byte[] body, string contentType) : base(page, "", output)
      {
        _body = body;
        _contentType = contentType;
      }

      public override string GetHttpVerbName() { return "POST"; }
      public override byte[] GetPreloadedEntityBody() { return _body; }
      public override bool IsEntireEntityBodyIsPreloaded() { return true; }

      public override string GetKnownRequestHeader(int index)
      {
        if (index == HeaderContentType) return _contentType;
        if (index == HeaderContentLength) return _body.Length.ToString();
        return base.GetKnownRequestHeader(index);
      }
    }
  }

  public class WebPageTests
  {
    [Fact]
    public void ConvertOfAnUploadedBmpAnswersAsRecognitionEnds()
    {
      string root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "Web_Application"));
      // CreateApplicationHost loads WebPageHost from the application's bin folder, so the test
      // assembly has to be copied there first.
      File.Copy(typeof(WebPageHost).Assembly.Location, Path.Combine(root, "bin", "Welsavex.Tests.dll"), true);
      // WebPageHost derives from MarshalByRefObject, so the test calls it through a proxy into the
      // ASP.NET domain.
      var host = (WebPageHost)ApplicationHost.CreateApplicationHost(typeof(WebPageHost), "/", root);

      string form = host.Request("Default.aspx", null, null);
      Assert.Contains("<option value=\"1\">TXT</option>", form);
      Assert.Contains("<option value=\"27\">Turkish</option>", form);

      string boundary = "----welsavex";
      var body = new StringBuilder();
      // ASP.NET needs the view state and event validation values posted back before it accepts the
      // postback. Any field the form lacks is skipped.
      foreach (string hidden in new[] { "__VIEWSTATE", "__VIEWSTATEGENERATOR", "__EVENTVALIDATION" })
      {
        Match m = Regex.Match(form, "id=\"" + hidden + "\" value=\"([^\"]*)\"");
        if (m.Success)
          body.Append("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + hidden + "\"\r\n\r\n" + m.Groups[1].Value + "\r\n");
      }
      // Destination type 1 is the TXT option checked above.
      foreach (string field in new[] { "DropDownListDestinationType=1", "DropDownListDespeckle=0", "DropDownListLanguage=0", "ButtonConvert=Convert" })
        body.Append("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + field.Split('=')[0] + "\"\r\n\r\n" + field.Split('=')[1] + "\r\n");
      string name = "webpage_" + Guid.NewGuid().ToString("N") + ".bmp";
      body.Append("--" + boundary + "\r\nContent-Disposition: form-data; name=\"FileUploadSource\"; filename=\"" + name + "\"\r\nContent-Type: image/bmp\r\n\r\n");
      string png = Path.Combine(Path.GetTempPath(), "webpage_test.png"), bmp = Path.ChangeExtension(png, ".bmp");
      using (var bitmap = new Bitmap(400, 100))
      using (var graphics = Graphics.FromImage(bitmap))
      {
        graphics.Clear(Color.White);
        graphics.DrawString("Invoice", new Font(FontFamily.GenericSansSerif, 40), Brushes.Black, 10, 10);
        bitmap.Save(png, ImageFormat.Png);
      }
      // A scanner's black-and-white page: a 1-bit BMP.
      Process.Start("convert", png + " -monochrome BMP3:" + bmp).WaitForExit();
      byte[] upload = File.ReadAllBytes(bmp);
      byte[] head = Encoding.ASCII.GetBytes(body.ToString());
      // The closing boundary ends with two dashes. The raw BMP bytes sit between the ASCII head
      // and this tail.
      byte[] tail = Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");
      var request = new MemoryStream();
      request.Write(head, 0, head.Length);
      request.Write(upload, 0, upload.Length);
      request.Write(tail, 0, tail.Length);
      // Another user's file of the same name, at the drive root: this upload must not replace it.
      string other = Path.Combine(Path.GetPathRoot(root), name);
      File.WriteAllText(other, "another user's page");

      try
      {
        // The worker cannot open its pipe client (hidden server name), so Recognize gives up and
        // the page answers ERROR.
        string answer = host.Request("Default.aspx", request.ToArray(), "multipart/form-data; boundary=" + boundary);
        Assert.StartsWith("ERROR", answer);
        Assert.Equal("another user's page", File.ReadAllText(other));
      }
      finally
      {
        File.Delete(other);
      }
    }
  }
}
