// Stand-in for the Foxit PDF SDK (own code, not the vendor's): the members GarteLix's PDF tool
// calls. The licence check stays in force: Library.Load refuses every serial and key, and a
// document cannot be opened while no licence is loaded (GetLastError then gives
// e_ErrInvalidLicense). Behind the gate the page text is read by PdfPig.
using System;
using System.Linq;
using UglyToad.PdfPig;

namespace Foxit
{
    public enum ErrorCode
    {
        e_ErrSuccess = 0,
        e_ErrFile = 1,
        e_ErrFormat = 2,
        e_ErrPassword = 3,
        e_ErrHandle = 4,
        e_ErrCertificate = 5,
        e_ErrUnknown = 6,
        e_ErrInvalidLicense = 7,
        e_ErrParam = 8
    }

    public static class Library
    {
        [ThreadStatic] private static ErrorCode lastError;

        /// <summary>True once a licence has been loaded; this stand-in never loads one.</summary>
        internal static bool Licensed { get; private set; }

        /// <summary>Loads the SDK licence: refused here, whatever serial and key are given.</summary>
        public static bool Load(string sn, string key)
        {
            Licensed = false;
            lastError = ErrorCode.e_ErrInvalidLicense;
            return false;
        }

        /// <summary>System fonts are PdfPig's business; nothing to load.</summary>
        public static void LoadSystemFonts()
        {
            lastError = Licensed ? ErrorCode.e_ErrSuccess : ErrorCode.e_ErrInvalidLicense;
        }

        public static ErrorCode GetLastError() => lastError;

        internal static void SetLastError(ErrorCode code) => lastError = code;
    }
}

namespace Foxit.PDF
{
    public class Document
    {
        private PdfDocument pdf;

        /// <summary>Opens the file; the outcome is in Library.GetLastError().</summary>
        public ErrorCode LoadFromFilePath(string path, string password, int flags)
        {
            ErrorCode code;
            if (!Library.Licensed)
                code = ErrorCode.e_ErrInvalidLicense;
            else
            {
                try
                {
                    pdf = string.IsNullOrEmpty(password)
                        ? PdfDocument.Open(path)
                        : PdfDocument.Open(path, new ParsingOptions { Password = password });
                    code = ErrorCode.e_ErrSuccess;
                }
                catch (System.IO.IOException)
                {
                    code = ErrorCode.e_ErrFile;
                }
                catch (Exception)
                {
                    code = ErrorCode.e_ErrFormat;
                }
            }
            Library.SetLastError(code);
            return code;
        }

        public int CountPages() => pdf?.NumberOfPages ?? 0;

        /// <param name="index">page index from 0</param>
        public Page LoadPage(int index, int flags, object pause)
        {
            if (pdf == null)
                throw new InvalidOperationException("No document is loaded.");
            return new Page(pdf.GetPage(index + 1));
        }

        public void Close()
        {
            pdf?.Dispose();
            pdf = null;
        }
    }

    public class Page
    {
        private readonly UglyToad.PdfPig.Content.Page page;

        internal Page(UglyToad.PdfPig.Content.Page page)
        {
            this.page = page;
        }

        public TextPage LoadTextPage(int flags) => new TextPage(page);
    }

    /// <summary>The characters of one page in reading order; words are joined by one space.</summary>
    public class TextPage
    {
        private readonly string text;

        internal TextPage(UglyToad.PdfPig.Content.Page page)
        {
            text = string.Join(" ", page.GetWords().Select(w => w.Text));
        }

        public int CountChars() => text.Length;

        public string GetChars(CharRange range)
        {
            int start = Math.Max(0, Math.Min(range.Start, text.Length));
            int count = Math.Max(0, Math.Min(range.Count, text.Length - start));
            return text.Substring(start, count);
        }
    }

    public struct CharRange
    {
        public CharRange(int start, int count)
        {
            Start = start;
            Count = count;
        }

        public int Start { get; }
        public int Count { get; }
    }
}
