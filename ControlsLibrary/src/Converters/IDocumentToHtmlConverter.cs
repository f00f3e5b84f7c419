/*
 * Converts an ICryptocontent source to HTML at a destination path, synchronously or
 * asynchronously.
 */
using System;
using ClientTypes;

namespace ControlsLibrary.Converters
{
    internal interface IDocumentToHtmlConverter
    {
        bool Convert(ICryptocontent src, string dstHtmlPath);

        IAsyncResult ConvertAsync(ICryptocontent src, string dstHtmlPath);
    }
}
