/*
 * Rewrites Outlook message HTML for display and reply. It turns cid picture references into inline
 * base64 data URLs and restores cid img tags from div or img placeholders styled by CSS classes.
 * It also finds tag, attribute and style areas by regex or index search. Cid strings and class
 * names are converted into each other by splitting on '_', '.' and '@'. Picture conversion asks an
 * IContent for each resource and, when something was replaced, tries to add an IE=edge
 * compatibility meta after <head>. Area finders return index and length tuples into the string
 * passed in, so callers must cut that same string.
 */
using ControlsLibrary.Helpers;
using Outlook2016AddIn.Interfaces;
using Outlook2016AddIn.Properties;
using Outlook2016AddIn.Utils;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Resources;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Windows.Forms;
using Clipboard = System.Windows.Forms.Clipboard;
using Control = System.Windows.Forms.Control;
using File = System.IO.File;
using Outlook = Microsoft.Office.Interop.Outlook;
using Path = System.IO.Path;
using Point = System.Drawing.Point;

namespace Outlook2016AddIn.Helpers
{
  public class HtmlHelper
  {
    /// <summary>
    /// Size in bytes (30 KB) above which picture content is reduced before base64 encoding when the
    /// IE version is below 9; it is also the target size passed to the reduction.
    /// </summary>
    private const long EMBEDDED_MIN_SIZE = 30 * 1024;
    private const long EMBEDDED_MAX_SIZE = 100 * 1024;

    private const string DEF_IMG_STYLE = " style='max-width:100%; height:auto;'";
    private const string PTRN_TAG_BY_NAMETILE = @"<{1}\b[^>]*name=[""|']?(?<id>[^[""|']*{0})[""|']?[^>]*>(?<link>.*?)<\/{1}>";
    /// <summary>
    /// {0} is the exact name value and {1} the tag name. The link group is the tag's content, which
    /// must lie on one line because '.' does not match newlines without the Singleline option.
    /// </summary>
    private const string PTRN_TAG_BY_NAME = @"<{1}\b[^>]*name=[""|']?{0}[""|']?[^>]*>(?<link>.*?)<\/{1}>";
    private const string PTRN_A_ATTRIBUTE = @"<a\b[^>]*{0}=[""|']?(?<attrValue>[^""|']*)[""|']?[^>]*>.*?<\/a>";
    /// <summary>
    /// {0} is the attribute and {1} the tag; the value stops at a quote, '|' or space.
    /// </summary>
    private const string PTRN_TAG_ATTRIBUTE = @"<{1}\b[^>]*{0}=[""|'|]?(?<attrValue>[^""|'| ]*)[^>]*>";
    /// <summary>
    /// Requires width, height, id and src in this order inside the tag, with src a cid: reference;
    /// the cid group excludes the 'cid:' prefix.
    /// </summary>
    private const string PTRN_IMG_TAG = @"<img\b[^>]*width=[""|']?(?<width>\w*)[^>]*height=[""|']?(?<height>\w*)[^>]*id=[""|']?(?<id>\w*)[^>]*src=[""|']?(?<src>cid:(?<cid>[^""|']*))[^>]*>";
    /// <summary>
    /// Same as the image pattern, but src comes before a shapes attribute whose value fills the id
    /// group.
    /// </summary>
    private const string PTRN_SHP_TAG = @"<img\b[^>]*width=[""|']?(?<width>\w*)[^>]*height=[""|']?(?<height>\w*)[^>]*src=[""|']?(?<src>cid:(?<cid>[^""|']*))[^>]*shapes=[""|']?(?<id>\w*)[^>]*>";
    /// <summary>
    /// Matches any img whose src is a cid reference, whatever its other attributes.
    /// </summary>
    private const string PTRN_IMG_SRC_CID = @"<img\b[^>]*src=[""|']?(?<src>cid:(?<cid>[^""|']*))[^>]*>";

    /// <summary>
    /// Alphabet for the random cid suffixes: 26 letters and 10 digits.
    /// </summary>
    private const string chars = "abcdefghijklmnopqrstuwvxyz0123456789";

    private static string GetFileName(string cid)
    {
      int pos = cid.IndexOf('@');
      if (pos < 0)
      {
        return cid.Substring(4);
      }

      return cid.Substring(0, pos);
    }

    /// <summary>
    /// A new array is built on each read, so a caller changing it affects no other caller.
    /// </summary>
    internal static char[] Delimiters
    {
      get { return new char[] { ' ', '"', '\'', '<', '>', '/', '=', ';', ':' }; }
    }

    /// <summary>
    /// With no ext, the text between the first two underscores is the extension:
    /// 'image001_png_abcd_efgh' gives pos 9, ext 'png' and 'image001.png'. With ext given, its
    /// first occurrence marks the split and the character before it is dropped as the separator.
    /// Returns null when a given ext is absent.
    /// </summary>
    internal static string FileFromClass(string className, string ext = null)
    {
      int pos = -1;
      if (string.IsNullOrEmpty(ext))
      {
        pos = className.IndexOf('_') + 1;
        int pos1 = className.IndexOf('_', pos);
        ext = className.Substring(pos, pos1 - pos);
      }
      else
      {
        pos = className.IndexOf(ext);
      }

      if (pos < 0)
      {
        return null;
      }
      return className.Substring(0, pos - 1) + "." + ext;
    }

    /// <summary>
    /// Builds 'image', the index padded to at least three digits, '.', ext, '@' and two random
    /// 8-character groups joined by '.'. For example, index 7 and 'png' give 'image007.png@'
    /// followed by the random part.
    /// </summary>
    internal static string GenerateCid(int index, string ext)
    {
      var rdm = new Random();
      var _suffix1 = new string(Enumerable.Repeat(chars, 8).Select(s => s[rdm.Next(s.Length)]).ToArray());
      var _suffix2 = new string(Enumerable.Repeat(chars, 8).Select(s => s[rdm.Next(s.Length)]).ToArray());

      return string.Format("image{0:000}.{1}@{2}.{3}", index, ext, _suffix1, _suffix2);
    }

    internal static string CidFromClass(string className, string ext = null)
    {
      if (ext == null && className.IndexOf('_') < 0)
      {
        return className;
      }

      int pos = -1;
      if (string.IsNullOrEmpty(ext))
      {
        pos = className.IndexOf('_') + 1;
        int pos1 = className.IndexOf('_', pos);
        ext = className.Substring(pos, pos1 - pos);
      }
      else
      {
        pos = className.IndexOf(ext);
      }

      if (pos < 0)
      {
        return null;
      }

      string rmd = className.Substring(pos + ext.Length + 1);
      return className.Substring(0, pos - 1) + "." + ext + "@" + rmd.Replace('_', '.');
    }

    /// <summary>
    /// Finds the CSS rule for img.&lt;class&gt;, or for div.&lt;class&gt; when none exists,
    /// anywhere in the text. From its body it reads the first width and height digits, the image
    /// subtype of a data:image URL and the decoded base64 bytes. Missing values stay 0, empty and
    /// null; the tuple is (id, ext, width, height, content), with id passed through unchanged.
    /// </summary>
    private static Tuple<string, string, int, int, byte[]> GetStyleClass(string htmlText, string className, string id)
    {
      Match mi = Regex.Match(htmlText, string.Format(@"\bimg.{0}\b[^{{]*{{(?<class>[^}}]*)}}", className), RegexOptions.IgnoreCase);
      if (!mi.Success)
      {
        mi = Regex.Match(htmlText, string.Format(@"\bdiv.{0}\b[^{{]*{{(?<class>[^}}]*)}}", className), RegexOptions.IgnoreCase);
      }

      if (!mi.Success)
      {
        return null;
      }

      string style = mi.Groups["class"].Value;

      int width = 0;
      // The number must follow the colon directly: 'width:12px;' gives 12, but 'width: 12px;'
      // leaves 0.
      Match m = Regex.Match(style, @"\bwidth:(?<width>\d+)[^;]*;", RegexOptions.IgnoreCase);
      if (m.Success)
      {
        width = int.Parse(m.Groups["width"].Value);
      }

      int height = 0;
      Match m0 = Regex.Match(style, @"\bheight:(?<height>\d+)[^;]*;", RegexOptions.IgnoreCase);
      if (m0.Success)
      {
        height = int.Parse(m0.Groups["height"].Value);
      }

      string ext = string.Empty;
      Match m2 = Regex.Match(style, @"\bbackground-image:url\(data:image\/(?<ext>[^;]*);", RegexOptions.IgnoreCase);
      if (m2.Success)
      {
        ext = m2.Groups["ext"].Value;
      }

      byte[] content = null;
      // The base64 text runs up to the first ')' or ';'.
      Match m3 = Regex.Match(style, @"\bbase64,(?<base64>[^\);]*)\);", RegexOptions.IgnoreCase);
      if (m3.Success)
      {
        content = Convert.FromBase64String(m3.Groups["base64"].Value);
      }

      return Tuple.Create(id, ext, width, height, content);
    }

    private const string COMPATIBLE_HEAD = "\r\n<meta http-equiv='X-UA-Compatible' content='IE=edge' />";

    /// <summary>
    /// Scans &lt;style&gt; blocks in order and stops at the first one containing name. It returns
    /// the name position, then the offset just past the next '{' and the offset of the following
    /// '}', both relative to the name. For example, name at 100, '{' at 118 and '}' at 150 give
    /// (100, 19, 50). Returns null when no style block contains the name.
    /// </summary>
    private static Tuple<int, int, int> GetStyleDefineArea(string htmlText, string name)
    {
      int pos = 0;
      int symPos = -1;
      while (true)
      {
        int beg = htmlText.IndexOf("<style", pos);
        if (beg < 0)
        {
          break;
        }

        beg += "<style".Length;
        pos = htmlText.IndexOf("</style>", beg);
        if (pos < 0)
        {
          break;
        }

        // The search is limited to the text between '<style' and the next '</style>'.
        symPos = htmlText.IndexOf(name, beg, pos - beg);
        if (symPos >= 0)
        {
          break;
        }

        pos += "</style>".Length;
      }

      if (symPos < 0)
      {
        return null;
      }

      int beg1 = htmlText.IndexOf('{', symPos) + 1;
      int end = htmlText.IndexOf('}', beg1);
      return Tuple.Create<int, int, int>(symPos, beg1 - symPos, end - symPos);
    }

    /// <summary>
    /// Inserts the meta right after the first '&lt;head&gt;' (6 characters, any case) unless the
    /// exact meta text is already present; text without a head tag is left unchanged.
    /// </summary>
    private static void TryAddCompatibleHead(ref string newContent)
    {
      if (newContent.IndexOf(COMPATIBLE_HEAD) < 0)
      {
        int pos = newContent.IndexOf("<head>", StringComparison.InvariantCultureIgnoreCase);
        if (pos >= 0)
        {
          newContent = newContent.Substring(0, pos + 6) + COMPATIBLE_HEAD + newContent.Substring(pos + 6);
        }
      }
    }

    /// <summary>
    /// Turns the div or img placeholders of downloaded HTML back into cid img tags and returns only
    /// the body. classes receives one entry per class name that has a CSS rule and stays null when
    /// no placeholder was found; without a body the input is returned whole.
    /// </summary>
    internal static string ExtractBodyText(string downloadedHtmlText, out Dictionary<string, Tuple<string, string, int, int, byte[]>> classes)
    {
      classes = null;

      // Placeholders are searched only inside the body, but their CSS rules are looked up in the
      // full text below.
      string html = GetBodyInnerText(downloadedHtmlText);
      if (string.IsNullOrEmpty(html))
      {
        return downloadedHtmlText;
      }

      int pos = 0;
      string bodyText = string.Empty;
      // Div placeholders are tried first, and img placeholders only when the body holds no div
      // placeholder, so the two kinds are never mixed. The class attribute must come before id.
      Match mt = Regex.Match(html, @"(?<img><div\b[^>]*class=['|""]?(?<class>[^['|""]*)['|""]?[^>]*id=['|""]?(?<id>[^['|""]*)['|""]?[^>]*>[^<]*<\/div>)", RegexOptions.IgnoreCase);
      if (!mt.Success)
      {
        mt = Regex.Match(html, @"(?<img><img\b[^>]*class=['|""]?(?<class>[^['|""]*)['|""]?[^>]*id=['|""]?(?<id>[^['|""]*)['|""]?[^>]*>)", RegexOptions.IgnoreCase);
      }

      while (mt.Success)
      {
        bodyText += html.Substring(pos, mt.Index - pos);
        pos = mt.Index + mt.Length;

        string id = mt.Groups["id"].Value;
        string className = mt.Groups["class"].Value;
        if (classes == null)
        {
          classes = new Dictionary<string, Tuple<string, string, int, int, byte[]>>();
        }

        Tuple<string, string, int, int, byte[]> clas;
        // A class is parsed once; later placeholders of the same class reuse its width, height and
        // ext but keep their own id.
        if (!classes.TryGetValue(className, out clas))
        {
          clas = GetStyleClass(downloadedHtmlText, className, id);
          if (clas != null)
            classes.Add(className, clas);
        }

        // A class without a CSS rule gets no entry, and its placeholder is kept as it is.
        bodyText += clas == null ? mt.Value : string.Format("<img width={0} height={1} id=\"{2}\" src=\"cid:{3}\">", clas.Item3, clas.Item4, id, CidFromClass(className, clas.Item2));
        mt = mt.NextMatch();
      }

      // Appends the text after the last placeholder, or the whole body when none matched.
      bodyText += html.Substring(pos);
      return bodyText;
    }

    /// <summary>
    /// Removes each '&lt;![if !vml]&gt;' ... '&lt;![endif]&gt;' wrapper and keeps its content, with
    /// the shape pictures inside converted to data URLs through ShapePattern. Text outside the
    /// wrappers is copied unchanged. An opening marker without a closing one ends the scan, and the
    /// rest is kept as it is. The compatibility meta is tried only when at least one wrapper was
    /// found.
    /// </summary>
    internal static string RemoveShapesBound(string htmlSource, IContent content)
    {
      bool same = false;
      int beg = 0, end = 0;
      int pos = 0;
      string newContent = string.Empty;
      for (; ; )
      {
        beg = htmlSource.IndexOf("<![if !vml]>", pos);
        if (beg < 0)
        {
          break;
        }

        end = htmlSource.IndexOf("<![endif]>", beg);
        if (end < 0)
        {
          break;
        }

        newContent += htmlSource.Substring(pos, beg - pos);
        pos = end + "<![endif]>".Length;
        string reduced = ConvertInlinePicturesAsBase64(htmlSource.Substring(beg + "<![if !vml]>".Length, end - beg - "<![if !vml]>".Length), ShapePattern, content);
        newContent += reduced;
        same = true;
      }

      newContent += htmlSource.Substring(pos);

      if (same)
      {
        TryAddCompatibleHead(ref newContent);
      }

      return newContent;
    }

    // Replaces inline pictures in the string with embedded base64 pictures
    internal static bool ConvertInlinePicturesAsBase64(ref string htmlText, IContent content)
    {
      try
      {
        if (string.IsNullOrWhiteSpace(htmlText))
        {
          return false;
        }

        if (content == null)
        {
          throw new ArgumentNullException("content", "<content> can not be null value");
        }

        bool success = false;
        string txt = htmlText;
        StringBuilder strBldr = new StringBuilder();
        int pos = 0;
        Match mt = Regex.Match(txt, PTRN_IMG_SRC_CID, RegexOptions.IgnoreCase);
        while (mt.Success)
        {
          string srcAttr = mt.Groups["cid"].Value;
          string fileName = GetFileName(srcAttr);
          string ext = fileName.Substring(fileName.LastIndexOf('.') + 1);

          // A missing resource, or one recalled while the current user is not the sender, keeps
          // its tag. pos is not advanced, so the original text is copied with the next segment.
          RdResource rdRes = content.GetResource(srcAttr);
          if (rdRes == null || (rdRes.IsRecalled && !content.IsSender))
          {
            mt = mt.NextMatch();
            continue;
          }

          string base64 = rdRes.Base64;
          string localPath = rdRes.FileName;
          // Stored base64 is used first. Otherwise the raw content is encoded, after being reduced
          // toward 30 KB when it is over that size and the IE version is below 9.
          if (string.IsNullOrEmpty(base64) && rdRes.Content != null)
          {
            byte[] image = rdRes.Content;
            if (image.Length > EMBEDDED_MIN_SIZE && RegistryHelper.IsIEVersionLessThan("9.0"))
            {
              image = FilesHelper.ReducePictureAsContent(image, EMBEDDED_MIN_SIZE);
            }

            base64 = Convert.ToBase64String(image);
          }

          // With neither base64 nor an existing local file, the loading animation is embedded as a
          // GIF. With a local file but no data, the tag points at the file through a file: URL
          // below.
          if (base64 == null && !FilesHelper.FileExistsFast(localPath))
          {
            Bitmap bitmap = Resources.loading_anim;
            ext = "gif";
            base64 = Convert.ToBase64String((byte[])new ImageConverter().ConvertTo(bitmap, typeof(byte[])));
          }

          success = true;
          strBldr.Append(txt.Substring(pos, mt.Index - pos));
          pos = mt.Index + mt.Length;
          // The rebuilt tag drops the original attributes; it carries the cid in alt plus the
          // fit-to-width style.
          strBldr.Append("<img");
          if (mt.Groups["id"].Success)
          {
            strBldr.Append(" id=\"" + mt.Groups["id"].Value + "\"");
          }

          if (base64 != null)
          {
            strBldr.Append(" alt=\"" + srcAttr + "\"" + DEF_IMG_STYLE + " src=\"data:image/" + ext + ";base64," + base64 + "\">");
          }
          else
          {
            strBldr.Append(" alt=\"" + srcAttr + "\"" + DEF_IMG_STYLE + " src=\"file:\\\\" + localPath + "\">");
          }

          mt = mt.NextMatch();
        }

        // htmlText is assigned only when at least one picture was replaced; otherwise it stays
        // unchanged and false is returned.
        if (success)
        {
          strBldr.Append(txt.Substring(pos));
          htmlText = strBldr.ToString();
          TryAddCompatibleHead(ref htmlText);
        }

        return success;
      }
      catch (Exception ex)
      {
        // Any failure, including the null content check, is rethrown wrapped, with the text length
        // (-1 for null) in the message.
        Exception nex = new Exception(string.Format("ConvertInlinePicturesAsBase64(htmlText[{0}])", htmlText == null ? -1 : htmlText.Length), ex);
        throw nex;
      }
    }

    internal static string ImagePattern
    {
      get { return PTRN_IMG_TAG; }
    }
    /// <summary>
    /// Matches the non-VML fallback pictures, which name their shape in a shapes attribute
    /// instead of an id.
    /// </summary>
    internal static string ShapePattern
    {
      get { return PTRN_SHP_TAG; }
    }

    // Returns the string with pictures matched by the pattern embedded as base64
    internal static string ConvertInlinePicturesAsBase64(string htmlText, string pattern, IContent content)
    {
      try
      {
        if (string.IsNullOrWhiteSpace(htmlText))
        {
          return htmlText;
        }

        if (content == null)
        {
          throw new ArgumentNullException("content", "<content> can not be null value");
        }

        string txt = htmlText;
        bool success = false;
        string newText = string.Empty;
        int pos = 0;
        // pattern must define a cid group. ImagePattern and ShapePattern also supply an id group,
        // which is copied into the new tag.
        Match mt = Regex.Match(txt, pattern, RegexOptions.IgnoreCase);
        while (mt.Success)
        {
          string srcAttr = mt.Groups["cid"].Value;
          string fileName = GetFileName(srcAttr);
          string ext = fileName.Substring(fileName.LastIndexOf('.') + 1);

          RdResource rdRes = content.GetResource(srcAttr);
          if (rdRes == null || (rdRes.IsRecalled && !content.IsSender))
          {
            mt = mt.NextMatch();
            continue;
          }

          string base64 = rdRes.Base64;
          if (string.IsNullOrEmpty(base64) && rdRes.Content != null)
          {
            byte[] image = rdRes.Content;
            if (image.Length > EMBEDDED_MIN_SIZE && RegistryHelper.IsIEVersionLessThan("9.0"))
            {
              image = FilesHelper.ReducePictureAsContent(image, EMBEDDED_MIN_SIZE);
            }

            base64 = Convert.ToBase64String(image);
          }

          // No local file is considered here: a resource without data always shows the loading
          // animation.
          if (base64 == null)
          {
            Bitmap bitmap = Resources.loading_anim;
            ext = "gif";
            base64 = Convert.ToBase64String((byte[])new ImageConverter().ConvertTo(bitmap, typeof(byte[])));
          }

          newText += txt.Substring(pos, mt.Index - pos);
          newText += "<img";
          if (mt.Groups["id"].Success)
          {
            newText += (" id=\"" + mt.Groups["id"].Value + "\"");
          }

          newText += (" alt=\"" + srcAttr + "\"" + DEF_IMG_STYLE + " src=\"data:image/" + ext + ";base64," + base64 + "\">");
          pos = mt.Index + mt.Length;
          success = true;
          mt = mt.NextMatch();
        }

        if (success)
        {
          // The meta can only be inserted where <head> lies before the end of the last replaced
          // picture, since the remainder is appended afterwards.
          TryAddCompatibleHead(ref newText);
          txt = newText + txt.Substring(pos);
        }

        return txt;
      }
      catch (Exception ex)
      {
        Exception nex = new Exception(string.Format("ConvertInlinePicturesAsBase64(htmlText[{0}], pattern:{1})", htmlText == null ? -1 : htmlText.Length, pattern), ex);
        throw nex;
      }
    }

    internal static string GetResponceEncryptedBody()
    {
      // Passes a style attribute in the configured error text colour as an argument to the
      // 'Mail_ResponceEncryptedBody' resource.
      string style = " style='color:" + ColorTranslator.ToHtml(SettingsManager.Clr_Text_Error) + "'";
      return MessageHelper.GetResource("Mail_ResponceEncryptedBody", style);
    }

    /// <summary>
    /// Loads the reply template and replaces the body of its span.MailOriginalClass rule, between
    /// '{' and '}', with the family and point size of the plain-text font setting. The template is
    /// returned unchanged when the rule is absent.
    /// </summary>
    internal static string GetResponceTemplate()
    {
      string text = MessageHelper.GetResourceText("ResponceTemplate.html");
      Tuple<int, int, int> cpmsds = GetStyleDefineArea(text, "span.MailOriginalClass");
      if (cpmsds != null)
      {
        StringBuilder sb = new StringBuilder();
        sb.Append(text.Substring(0, cpmsds.Item1 + cpmsds.Item2));
        Font fnt = SettingsManager.Font_HtmlPlainText;
        string st = string.Format(" font-family: {0}; font-size:{1}pt; ", fnt.FontFamily.Name, fnt.SizeInPoints);
        sb.Append(st);
        sb.Append(text.Substring(cpmsds.Item1 + cpmsds.Item3));
        text = sb.ToString();
      }

      return text;
    }

    /// <summary>
    /// Searches a tags by their quoted href value and returns, for the first value starting with
    /// value: its index, its length, the index after the prefix and the remaining length. For
    /// example, href 'prefix123' at index 40 with value 'prefix' gives (40, 9, 46, 3). Returns null
    /// for empty text or no match.
    /// </summary>
    internal static Tuple<int, int, int, int> GetTagAreaLikedAttributeValue(string outerText, string tagName, string attrName, string value)
    {
      if (string.IsNullOrEmpty(outerText))
      {
        return null;
      }

      Match mt = Regex.Match(outerText, string.Format(@"(?<beg><a\b[^>]*href=[""|'](?<val>[^""|']*)[""|'][^>]*>)", attrName, tagName), RegexOptions.IgnoreCase);
      while (mt.Success)
      {
        Group gr = mt.Groups["val"];
        if (gr.Value.StartsWith(value))
        {
          int pos = gr.Index + value.Length;
          int len = gr.Length - value.Length;
          return Tuple.Create<int, int, int, int>(gr.Index, gr.Length, pos, len);
        }

        mt = mt.NextMatch();
      }

      return null;
    }

    /// <summary>
    /// Returns the value of attrName from the first a tag that has it and is closed by &lt;/a&gt;
    /// on the same line; the value ends at a quote or '|'.
    /// </summary>
    internal static string GetATagsAttribute(string linkOuterText, string attrName)
    {
      if (string.IsNullOrEmpty(linkOuterText))
      {
        return null;
      }

      Match mt = Regex.Match(linkOuterText, string.Format(PTRN_A_ATTRIBUTE, attrName), RegexOptions.IgnoreCase);
      if (mt.Success)
      {
        return mt.Groups["attrValue"].Value;
      }

      return null;
    }

    // Returns text position and length of tag area (Exemple __text__ <##tag##> __tag__ <##/tag##> __text__)
    //
    internal static Tuple<int, int> GetUniqueTagInnerArea(string htmlText, string tagName)
    {
      Match matchBeg = Regex.Match(htmlText, string.Format(@"<{0}\b[^>]*>", tagName), RegexOptions.IgnoreCase);
      if (matchBeg.Success)
      {
        // The closing tag is the first one in the whole text, not one searched after the opening
        // tag, so the tag is expected only once. For '<body x>abc</body>' at index 0 the result is
        // (8, 3).
        Match matchEnd = Regex.Match(htmlText, string.Format(@"<\/{0}>", tagName), RegexOptions.IgnoreCase);
        if (matchEnd.Success)
        {
          int textPos = matchBeg.Index + matchBeg.Length;
          return Tuple.Create(textPos, matchEnd.Index - textPos);
        }
      }

      // Nothing found
      return null;
    }

    internal static string GetBodyInnerText(string htmlText)
    {
      // Returns null when either body tag is missing.
      Tuple<int, int> cpms = GetUniqueTagInnerArea(htmlText, "body");
      if (cpms != null)
      {
        return htmlText.Substring(cpms.Item1, cpms.Item2);
      }

      // Nothing found
      return null;
    }

    // Returns text position and length of designated name area (Exemple __text__ <##tag_name##> __link__ <##/tag_name##> __text__)
    //
    internal static Tuple<int, int> GetNamedArea(string htmlText, string areaName, string tagName = "a")
    {
      Match match = Regex.Match(htmlText, string.Format(PTRN_TAG_BY_NAME, areaName, tagName), RegexOptions.IgnoreCase);
      if (match.Success)
      {
        return Tuple.Create(match.Groups["link"].Index, match.Groups["link"].Length);
      }

      // Nothing found
      return null;
    }

    // Returns text position and cpmpete length of designated named area (Exemple __text__ ##<tag_name>## __link__ ##</tag_name>## __text__)
    //
    internal static Tuple<int, int> GetOuterNamedArea(string htmlText, string areaName, string tagName = "a")
    {
      Match match = Regex.Match(htmlText, string.Format(PTRN_TAG_BY_NAME, areaName, tagName), RegexOptions.IgnoreCase);
      if (match.Success)
      {
        // Unlike GetNamedArea, the span includes the opening and closing tags.
        return Tuple.Create(match.Index, match.Length);
      }

      // Nothing found
      return null;
    }

    /// <summary>
    /// Deletes only the first '&lt;!--[if lte mso 15]--&gt;' ... '&lt;!--[endif]--&gt;' block,
    /// markers included. The block must lie on one line.
    /// </summary>
    internal static string RemoveOwaReferenceAttachments(string htmlFull)
    {
      Match mi = Regex.Match(htmlFull, @"<!--\[if lte mso 15\]-->.*?<!--\[endif\]-->");
      if (mi.Success)
      {
        return htmlFull.Substring(0, mi.Index) + htmlFull.Substring(mi.Index + mi.Length);
      }

      return htmlFull;
    }

    internal static string ScaleLogoImage(string htmlFull, float scaleFactor)
    {
      // Takes the first img with alt before style. Group 1 is the alt value and group 2 the style
      // value, since the pattern has no unnamed groups.
      Match mi = Regex.Match(htmlFull, string.Format(@"<{0}\b[^>]*{1}=[""|'| ]?(?<attr1Value>[^""|'| ]*)[""|'| ]?[^>]*{2}=[""|'|]?(?<attr2Value>[^""|'|]*)[^>]*>", "img", "alt", "style"), RegexOptions.IgnoreCase);
      // When the alt value starts with the logo file name, the style value is replaced by a width
      // and height scaled from 496 by 94 pixels; for example, factor 0.5 scales them to 248 and
      // 47.
      if (mi.Success && mi.Groups[1].Value.StartsWith("pridetia-mail-logo.png"))
      {
        string scale = string.Format("width:{0:.}px; height:{1:.}px;", 496f * scaleFactor, 94f * scaleFactor);
        return htmlFull.Substring(0, mi.Groups[2].Index) + scale + htmlFull.Substring(mi.Groups[2].Index + mi.Groups[2].Length);
      }

      return htmlFull;
    }

    /// <summary>
    /// Returns the outer index, outer length, inner index and inner length of the last element of
    /// tagName whose content lies on one line; returns null when there is none.
    /// </summary>
    internal static Tuple<int, int, int, int> GetLastArea(string text, string tagName)
    {
      MatchCollection matches = Regex.Matches(text, string.Format("<{0}\\b[^>]*>(?<innerArea>.*?)<\\/{0}>", tagName), RegexOptions.IgnoreCase);
      if (matches.Count > 0)
      {
        Match last = matches[matches.Count - 1];
        return Tuple.Create(last.Index, last.Length, last.Groups["innerArea"].Index, last.Groups["innerArea"].Length);
      }

      return null;
    }

    /// <summary>
    /// Requires the rule written exactly as 'img.&lt;class&gt; {' with one space. It decodes the
    /// text between 'base64,' and ');' only when both lie before the rule's closing brace, and
    /// returns null otherwise.
    /// </summary>
    internal static byte[] GetClassBackgroundImage(string htmlText, string className)
    {
      int pos1 = htmlText.IndexOf("img." + className + " {");
      if (pos1 >= 0)
      {
        int pos2 = htmlText.IndexOf("}", pos1 + 1);
        if (pos2 > pos1)
        {
          int pos3 = htmlText.IndexOf("base64,", pos1 + 1);
          if (pos3 > pos1 && pos3 < pos2)
          {
            int pos4 = htmlText.IndexOf(");", pos3 + "base64,".Length);
            if (pos4 > pos3 && pos4 < pos2)
            {
              return Convert.FromBase64String(htmlText.Substring(pos3 + "base64,".Length, pos4 - pos3 - "base64,".Length));
            }
          }
        }
      }

      return null;
    }
  }
}
