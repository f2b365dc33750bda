/*
 * Handles admin upload requests: ProcessRequest reads "act" and passes the request to one of five
 * save routines. Each routine builds a folder under ~/upload/ from the "dic" parameter, makes
 * CheckInFolder confirm that the resolved folder and file stay under that root, creates the folder
 * if needed and stores the content under a generated name. The multipart routines write a
 * JSON-RPC-style success or error string naming the stored file, while Base64ToImage returns an
 * app-relative path or null. Extensions go through CheckExt against PictureExts and VideoExts, and
 * the thumbnail branch scales the saved image through SizeImageWithOldPercent and CutImage.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.IO;
using System.Drawing;

namespace quaveria.admin.page.ashx.common
{
    /// <summary>
    /// upload 的摘要说明
    /// </summary>
    public class upload : IHttpHandler
    {
        /// <summary>
        /// Acts are matched by exact, case-sensitive comparison, and Response.End ends the response
        /// after a matched branch. An unknown or missing act writes nothing, so the caller gets an
        /// empty text/plain body.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";

            string act = context.Request.Params["act"];

            if (act == "upload")
            {
                string dic = context.Request.Params["dic"];
                SavePic(dic);
                context.Response.End();
            }
            if (act == "uploadm")
            {
                string dic = context.Request.Params["dic"];
                // Convert.ToInt32 turns a missing maxWidth into 0, and SavePicm then reaches its
                // error response after the original file is already on disk. A non-numeric value
                // throws here, outside any try block.
                int maxWidth = Convert.ToInt32(context.Request.Params["maxWidth"]);
                SavePicm(dic, maxWidth);
                context.Response.End();
            }
            if (act == "saveBase64Image")
            {
                string dic = context.Request.Params["dic"];
                string image = context.Request.Params["image"];
                // The result is the returned app-relative path, or null when decoding or saving
                // failed.
                string result = Base64ToImage(dic, image);
                context.Response.Write(result);
                context.Response.End();
            }
            if (act == "uploadFile")
            {
                string dic = context.Request.Params["dic"];
                SaveFile(dic);
                context.Response.End();
            }
            if (act == "uploadVideo")
            {
                string dic = context.Request.Params["dic"];
                SaveVideo(dic);
                context.Response.End();
            }
        }

        //保存文件
        private void SaveFile(string dic)
        {
            try
            {
                // dic is pasted into the path as given, so CheckInFolder below is what keeps the
                // folder inside ~/upload/. The literal starts with "~", so the next line always
                // takes the MapPath branch.
                var urlPath = "~/upload/" + dic + "/";
                var fileName = string.Empty;
                urlPath = urlPath.IndexOf("~") > -1 ? HttpContext.Current.Server.MapPath(urlPath) : urlPath;
                // Throws ArgumentException when dic resolves outside the upload root, for example
                // "../bin"; the catch turns this into the error response.
                CheckInFolder(HttpContext.Current.Server.MapPath("~/upload/"), urlPath);
                var files = HttpContext.Current.Request.Files;
                if (!Directory.Exists(urlPath))
                    Directory.CreateDirectory(urlPath);

                // A content type without '/' makes contentType[1] throw IndexOutOfRangeException,
                // which is caught as an error.
                var contentType = files[0].ContentType.Split('/');
                // The extension comes from the MIME subtype and may be any picture or video type:
                // "image/png" gives "png", while "application/pdf" is rejected by CheckExt.
                var savedExt = CheckExt(contentType[1], PictureExts, VideoExts);
                // The GUID without dashes gives 32 hex characters, so client names never reach the
                // disk.
                fileName = Guid.NewGuid().ToString().Replace("-", "") + "." + savedExt;
                var fileUrl = urlPath + fileName;
                // Rechecks the full file path, not just the folder, before anything is written.
                CheckInFolder(urlPath, fileUrl);
                files[0].SaveAs(fileUrl);
                // Only the bare file name is returned; the client must already know the dic folder
                // to build a URL.
                var result = "{\"jsonrpc\" : \"2.0\", \"result\" : \"success\", \"id\" : \"" + fileName + "\"}";
                System.Web.HttpContext.Current.Response.Write(result);
            }
            catch (Exception ex)
            {
                Common.Define.LogHelper.ErrorLog(this.GetType(),ex);
                var result = "{\"jsonrpc\" : \"2.0\", \"result\" : \"error\"}";
                System.Web.HttpContext.Current.Response.Write(result);
            }

        }

        //保存音频
        private void SaveVideo(string dic)
        {
            try
            {
                var urlPath = "~/upload/" + dic + "/";
                var fileName = string.Empty;
                urlPath = urlPath.IndexOf("~") > -1 ? HttpContext.Current.Server.MapPath(urlPath) : urlPath;
                CheckInFolder(HttpContext.Current.Server.MapPath("~/upload/"), urlPath);
                var files = HttpContext.Current.Request.Files;
                if (!Directory.Exists(urlPath))
                    Directory.CreateDirectory(urlPath);

                var contentType = files[0].ContentType.Split('/');
                var savedExt = contentType[1];
                // Unlike SaveFile, the extension comes from the client's file name and only video
                // types pass: "clip.MP4" becomes "mp4".
                fileName = Guid.NewGuid().ToString().Replace("-", "") + "." + CheckExt(Path.GetExtension(files[0].FileName), VideoExts);
                var fileUrl = urlPath + fileName;
                CheckInFolder(urlPath, fileUrl);
                files[0].SaveAs(fileUrl);
                var result = "{\"jsonrpc\" : \"2.0\", \"result\" : \"success\", \"id\" : \"" + fileName + "\"}";
                System.Web.HttpContext.Current.Response.Write(result);
            }
            catch (Exception ex)
            {
                Common.Define.LogHelper.ErrorLog(this.GetType(), ex);
                var result = "{\"jsonrpc\" : \"2.0\", \"result\" : \"error\"}";
                System.Web.HttpContext.Current.Response.Write(result);
            }

        }

        //保存图片
        private void SavePic(string dic)
        {
            try
            {
                var urlPath = "~/upload/" + dic + "/";
                var fileName = string.Empty;
                urlPath = urlPath.IndexOf("~") > -1 ? HttpContext.Current.Server.MapPath(urlPath) : urlPath;
                CheckInFolder(HttpContext.Current.Server.MapPath("~/upload/"), urlPath);
                var files = HttpContext.Current.Request.Files;
                if (!Directory.Exists(urlPath))
                    Directory.CreateDirectory(urlPath);

                var contentType = files[0].ContentType.Split('/');
                // "image/jpeg" maps to "jpg" through the empty-string step below; other subtypes
                // such as "png" are kept as they are.
                var savedExt = contentType[1].Equals("jpeg", StringComparison.CurrentCultureIgnoreCase) ? "" : contentType[1];
                savedExt = (string.IsNullOrEmpty(savedExt)) ? "jpg" : savedExt;

                // Request["name"] searches query string, form, cookies and server variables in
                // turn.
                var name = HttpContext.Current.Request["name"];

                // A name with an extension wins over the MIME type: name "a.PNG" with type
                // image/jpeg is stored as ".png". A missing name gives a null extension and falls
                // to the MIME branch.
                if (!string.IsNullOrEmpty(Path.GetExtension(name)))
                {
                    fileName = Guid.NewGuid().ToString().Replace("-", "") + "." + CheckExt(Path.GetExtension(name), PictureExts);
                }
                else
                {
                    fileName = Guid.NewGuid().ToString().Replace("-", "") + "." + CheckExt(savedExt, PictureExts);
                }
                var fileUrl = urlPath + fileName;
                CheckInFolder(urlPath, fileUrl);
                files[0].SaveAs(fileUrl);
                var result = "{\"jsonrpc\" : \"2.0\", \"result\" : \"success\", \"id\" : \"" + fileName + "\"}";
                System.Web.HttpContext.Current.Response.Write(result);
            }
            catch (Exception ex)
            {
                Common.Define.LogHelper.ErrorLog(this.GetType(), ex);
                var result = "{\"jsonrpc\" : \"2.0\", \"result\" : \"error\"}";
                System.Web.HttpContext.Current.Response.Write(result);
            }
        }

        //保存图片含缩略图
        private void SavePicm(string dic, int maxWidth)
        {
            try
            {

                var urlPath = "~/upload/" + dic + "/";
                var fileName = string.Empty;
                urlPath = urlPath.IndexOf("~") > -1 ? HttpContext.Current.Server.MapPath(urlPath) : urlPath;
                CheckInFolder(HttpContext.Current.Server.MapPath("~/upload/"), urlPath);
                var files = HttpContext.Current.Request.Files;
                if (!Directory.Exists(urlPath))
                    Directory.CreateDirectory(urlPath);

                var contentType = files[0].ContentType.Split('/');
                var savedExt = contentType[1].Equals("jpeg", StringComparison.CurrentCultureIgnoreCase) ? "" : contentType[1];
                savedExt = (string.IsNullOrEmpty(savedExt)) ? "jpg" : savedExt;
                var name = HttpContext.Current.Request["name"];

                if (!string.IsNullOrEmpty(Path.GetExtension(name)))
                {
                    fileName = Guid.NewGuid().ToString().Replace("-", "") + "." + CheckExt(Path.GetExtension(name), PictureExts);
                }
                else
                {
                    fileName = Guid.NewGuid().ToString().Replace("-", "") + "." + CheckExt(savedExt, PictureExts);
                }
                var fileUrl = urlPath + fileName;
                CheckInFolder(urlPath, fileUrl);
                // The thumbnail path ("m" plus the name) is checked too, before the original is
                // written.
                CheckInFolder(urlPath, urlPath + "m" + fileName);
                files[0].SaveAs(fileUrl);

                // The original is read back from disk so its real pixel size drives the thumbnail.
                var image = System.Drawing.Image.FromFile(fileUrl);

                // Keeps the aspect ratio: a 1200x800 upload with maxWidth 300 gives 800/1200*300 =
                // 200.
                var newHeight = Convert.ToInt32((double)image.Height / image.Width * maxWidth);

                // The target ratio here matches the source, so the crop ratio is about 1 and the
                // image is only scaled.
                var fineImage = SizeImageWithOldPercent(image, maxWidth, newHeight);//原始尺寸缩略图

                // GIF-encoded data is written under the original extension, so "mabc.jpg" holds
                // GIF data.
                fineImage.Save(urlPath + "m" + fileName, System.Drawing.Imaging.ImageFormat.Gif);//生成的缩略图
                fineImage.Dispose();
                image.Dispose();

                // The id names the thumbnail ("m" prefix); the full-size file shares the name
                // without the prefix.
                var result = "{\"jsonrpc\" : \"2.0\", \"result\" : \"success\", \"id\" : \"m" + fileName + "\"}";
                System.Web.HttpContext.Current.Response.Write(result);
            }
            catch (Exception ex)
            {
                Common.Define.LogHelper.ErrorLog(this.GetType(), ex);
                var result = "{\"jsonrpc\" : \"2.0\", \"result\" : \"error\"}";
                System.Web.HttpContext.Current.Response.Write(result);
            }
        }

        //base64保存为图片
        public static string Base64ToImage(string dic, string source)
        {
            try
            {
                // The name is the local time to four fractional digits with the 12-hour "hh"
                // field. It always ends in .jpg because the data is re-encoded as JPEG.
                DateTime dt = DateTime.Now;
                string folderPath = "~/upload/" + dic + "/";
                // Throws on a dic that leaves ~/upload/; the catch below returns null for it.
                CheckInFolder(System.Web.HttpContext.Current.Server.MapPath("~/upload/"), System.Web.HttpContext.Current.Server.MapPath(folderPath));
                string fileName = dt.ToString("yyyyMMddhhmmssffff") + ".jpg"; ;

                // Drops a data-URL prefix such as "data:image/png;base64,". Without a comma
                // IndexOf gives -1, so +1 keeps the whole string.
                string base64String = source.Substring(source.IndexOf(',') + 1);

                // Strips '%' and stray commas and turns spaces back into '+', which form encoding
                // turns into spaces.
                base64String = base64String.Trim().Replace("%", "").Replace(",", "").Replace(" ", "+");
                // Pads to a multiple of four: a length of 10 leaves remainder 2 and is padded to
                // 12 with "==".
                if (base64String.Length % 4 > 0)
                {
                    base64String = base64String.PadRight(base64String.Length + 4 - (base64String.Length % 4), '=');
                }
                base64String = base64String.Trim(new char[1] { '\0' });
                // Invalid Base64 throws FormatException, which ends in the null return.
                byte[] picData = Convert.FromBase64String(base64String);

                using (MemoryStream memStream = new MemoryStream(picData))
                {
                    // The bitmap reads from memStream, so it is saved inside the using block while
                    // the stream is still open.
                    Bitmap bmp2 = new Bitmap(memStream);
                    if (!System.IO.Directory.Exists(System.Web.HttpContext.Current.Server.MapPath(folderPath)))
                    {
                        System.IO.Directory.CreateDirectory(System.Web.HttpContext.Current.Server.MapPath(folderPath));
                    }
                    bmp2.Save(System.Web.HttpContext.Current.Server.MapPath(folderPath + fileName), System.Drawing.Imaging.ImageFormat.Jpeg);

                    memStream.Close();
                    // "~/upload/news/".Split('~')[1] is "/upload/news/", so dic "news" returns
                    // "/upload/news/" plus the file name.
                    return folderPath.Split('~')[1] + fileName;
                }
            }
            catch (Exception ex)
            {
                // Every failure returns null without logging, unlike the multipart routines.
                return null;
            }


        }



        //剪切图片上传
        public static string SaveBase64Image(string dic, string source)
        {
            // Decodes exactly like Base64ToImage, but redraws the image onto a fresh bitmap before
            // saving.
            try
            {
                DateTime dt = DateTime.Now;

                string folderPath = "~/upload/" + dic + "/";
                CheckInFolder(HttpContext.Current.Server.MapPath("~/upload/"), HttpContext.Current.Server.MapPath(folderPath));

                string fileName = dt.ToString("yyyyMMddhhmmssffff") + ".jpg"; ;

                string base64String = source.Substring(source.IndexOf(',') + 1);

                base64String = base64String.Trim().Replace("%", "").Replace(",", "").Replace(" ", "+");
                if (base64String.Length % 4 > 0)
                {
                    base64String = base64String.PadRight(base64String.Length + 4 - (base64String.Length % 4), '=');
                }
                base64String = base64String.Trim(new char[1] { '\0' });
                byte[] picData = Convert.FromBase64String(base64String);

                using (MemoryStream memStream = new MemoryStream(picData))
                {
                    Bitmap bmp2 = new Bitmap(memStream);
                    if (!System.IO.Directory.Exists(HttpContext.Current.Server.MapPath(folderPath)))
                    {
                        System.IO.Directory.CreateDirectory(HttpContext.Current.Server.MapPath(folderPath));
                    }
                    // The copy has the same size and no longer depends on the source stream; the
                    // DrawImage call paints the source onto it again at 0,0.
                    Bitmap bitmap = new Bitmap(bmp2, bmp2.Width, bmp2.Height);
                    Graphics graphic = Graphics.FromImage(bitmap);
                    graphic.DrawImage(bmp2, 0, 0);
                    graphic.Dispose();
                    bitmap.Save(System.Web.HttpContext.Current.Server.MapPath(folderPath + fileName), System.Drawing.Imaging.ImageFormat.Jpeg);

                    memStream.Close();
                    return folderPath.Split('~')[1] + fileName;
                }
            }
            catch (Exception ex)
            {
                return null;
            }

        }

        // 可保存的扩展名：图片、视频
        private static readonly string[] PictureExts = { "jpg", "jpeg", "png", "gif", "bmp", "webp" };
        private static readonly string[] VideoExts = { "mp4", "m4v", "mov", "webm", "ogv", "avi", "wmv", "flv", "3gp", "mkv" };

        // 扩展名须为所列的一种（不分大小写），否则抛出异常
        private static string CheckExt(string ext, params string[][] allowed)
        {
            // Null becomes empty, leading dots are dropped and the case is lowered, so ".JPG" and
            // "jpg" both give "jpg".
            ext = (ext ?? "").TrimStart('.').ToLowerInvariant();
            foreach (var exts in allowed)
            {
                // Exact match against each list in turn; the first list that contains ext wins.
                if (Array.IndexOf(exts, ext) > -1)
                {
                    return ext;
                }
            }
            // Callers catch this and report an error instead of saving.
            throw new ArgumentException("ext");
        }

        private static void CheckInFolder(string baseFolder, string path)
        {
            string root = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // Ordinal comparison is case-sensitive, so a path that differs from the root only in
            // letter case is rejected.
            if (!full.StartsWith(root, StringComparison.Ordinal))
            {
                throw new ArgumentException("path");
            }
        }

        private System.Drawing.Image GetImage(string path)
        {
            // Any path starting with "http", including https, is downloaded with a 10-second
            // timeout; anything else is read as a local file.
            if (path.StartsWith("http"))
            {
                System.Net.WebRequest webreq = System.Net.WebRequest.Create(path);

                webreq.Timeout = 10000;

                System.Net.HttpWebResponse webrsp = (System.Net.HttpWebResponse)webreq.GetResponse();

                System.IO.Stream stream = webrsp.GetResponseStream();

                // Image.FromStream decodes from the live response stream, which stays open here.
                return System.Drawing.Image.FromStream(stream);
            }
            else
            {

                return System.Drawing.Image.FromFile(path);
            }


        }

        //保存缩略图
        private void CreateThumbnailImage(string fileName, string smallPath, int width, int height)
        {
            // The thumbnail goes next to the source as "m" plus the name, the same convention as
            // SavePicm.
            string smallName = "m" + fileName;
            System.Drawing.Image image = System.Drawing.Image.FromFile(smallPath + fileName);
            // GetThumbnailImage requires an abort delegate, and callBack supplies one that returns
            // true.
            System.Drawing.Image.GetThumbnailImageAbort callb = new System.Drawing.Image.GetThumbnailImageAbort(callBack);
            System.Drawing.Image bitmap = image.GetThumbnailImage(width, height, callb, new System.IntPtr());
            bitmap.Save(smallPath + smallName);
            image.Dispose();
            bitmap.Dispose();
        }
        private bool callBack()
        {
            return true;
        }

        private void AddInfo(System.Drawing.Image image, string strAdd, string newFileName, int fontSize)
        {
            System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(image);//添加文字
            System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bitmap);
            // The text is drawn in red near the bottom centre: for an 800x600 image it starts at
            // (320, 570).
            g.DrawString(strAdd, new System.Drawing.Font("宋体", fontSize), new System.Drawing.SolidBrush(System.Drawing.Color.Red), image.Width / 2 - 80, image.Height - 30);
            // newFileName goes through MapPath, so it must be an app-relative or virtual path; the
            // output is GIF.
            bitmap.Save(System.Web.HttpContext.Current.Server.MapPath(newFileName), System.Drawing.Imaging.ImageFormat.Gif);//保存到指定目录
        }

        ////图片按原始比例缩小的固定图片
        public System.Drawing.Bitmap SizeImageWithOldPercent(System.Drawing.Image srcImage, int iWidth, int iHeight)
        {
            try
            {
                int srcImageWidth = srcImage.Width;//原图片宽度
                int srcImageHeight = srcImage.Height;//原图片高度
                int startX = 0;
                int startY = 0;
                double iNewPer = 1;

                // Compares the target ratio with the source ratio: a 1200x800 source with a
                // 300x200 target gives 1.5*(800/1200) = 1.0, so nothing is cropped.
                iNewPer = (Convert.ToDouble(iWidth) / Convert.ToDouble(iHeight)) * (Convert.ToDouble(srcImage.Height) / Convert.ToDouble(srcImage.Width));

                // Above 1 the source width is divided by the factor; below 1 the source height is
                // multiplied by it.
                if (iNewPer > 1)
                {
                    srcImageWidth = int.Parse(Math.Round(srcImage.Width / iNewPer).ToString());
                }
                else if (iNewPer < 1)
                {
                    srcImageHeight = int.Parse(Math.Round(srcImage.Height * iNewPer).ToString());
                }

                if (srcImageWidth != srcImage.Width)
                {
                    // startX is half of the removed width, so the cut region sits in the
                    // horizontal middle.
                    startX = Math.Abs(int.Parse(Math.Round(((Convert.ToDouble(srcImage.Width) - Convert.ToDouble(srcImageWidth)) / 2)).ToString()));
                }
                else if (srcImageHeight != srcImage.Height)
                {
                    // A vertical offset is only computed when the width was left unchanged.
                    startY = Math.Abs(int.Parse(Math.Round(((Convert.ToDouble(srcImage.Height) - Convert.ToDouble(srcImageHeight)) / 2)).ToString()));
                }
                // CutImage can return null; DrawImage then throws and the method returns null.
                Bitmap newBitMap = CutImage(srcImage, startX, startY, srcImageWidth, srcImageHeight);
                Bitmap newBitMap1 = new Bitmap(iWidth, iHeight);
                Graphics g = Graphics.FromImage(newBitMap1); //根据图片创建画板
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Default;
                // The cut region is stretched onto a bitmap of exactly iWidth by iHeight.
                g.DrawImage(newBitMap, new Rectangle(0, 0, iWidth, iHeight), new Rectangle(0, 0, newBitMap.Width, newBitMap.Height), GraphicsUnit.Pixel);
                g.Dispose();
                newBitMap.Dispose();
                return newBitMap1;
            }
            catch (Exception ex)
            {
                // Any failure, including a zero or negative target size, returns null.
                return null;
            }

        }

        //截性图片
        public Bitmap CutImage(System.Drawing.Image b, int StartX, int StartY, int iWidth, int iHeight)
        {
            if (b == null)
            {
                return null;
            }

            int w = b.Width;
            int h = b.Height;

            // A start point outside the image returns null instead of an empty bitmap.
            if (StartX >= w || StartY >= h)
            {
                return null;
            }

            // Clamps the size to the image edge: width 100, StartX 30 and iWidth 90 give 70.
            if (StartX + iWidth > w)
            {
                iWidth = w - StartX;
            }
            if (StartY + iHeight > h)
            {
                iHeight = h - StartY;
            }

            try
            {
                // A zero or negative size makes the Bitmap constructor throw, which is turned into
                // null.
                Bitmap bmpOut = new Bitmap(iWidth, iHeight);

                Graphics g = Graphics.FromImage(bmpOut);
                g.DrawImage(b, new Rectangle(0, 0, iWidth, iHeight), new Rectangle(StartX, StartY, iWidth, iHeight), GraphicsUnit.Pixel);
                g.Dispose();
                return bmpOut;
            }
            catch
            {
                return null;
            }

        }

        /// <summary>
        /// Returning false means ASP.NET does not reuse one handler instance across requests.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
