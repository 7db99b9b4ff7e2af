/*
 * Writes XAML elements as text lines through a StreamWriter over the export stream. BeginContainer
 * builds an opening tag from attribute strings that are already formatted, and EndContainer writes
 * the matching closing tag, so callers must pair the two.
 */
using System;
using System.IO;
using System.Text;

namespace XamlWriting
{
    internal partial class XamlWriter : IXamlWriter, IDisposable
    {
        protected const string PresentationNamespace = "xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"";
        private const char Space = ' ';
        private const char Quote = '"';
        private const string OpenTagFormat = "<{0} ";
        private const string CloseTagFormat = "</{0}>";

        protected StreamWriter Writer;

        public XamlWriter(Stream stream)
        {
            Writer = new StreamWriter(stream);
        }

        /// <summary>
        /// Each value is followed by a space, and a top-level element (isInner false) ends with the
        /// presentation namespace while an inner one ends with a bare "&gt;". For example,
        /// "TextBlock" with values A and B and isInner true gives "&lt;TextBlock A B &gt;". A null
        /// name writes nothing and returns false.
        /// </summary>
        public bool BeginContainer(string shapeName, bool isInner, params string[] values)
        {
            StringBuilder builder = new StringBuilder();
            if (shapeName != null)
            {
                builder.AppendFormat(OpenTagFormat, shapeName);
                for (int i = 0; i < values.Length; i++)
                {
                    builder.AppendFormat("{0} ", values[i]);
                }
                if (isInner)
                {
                    builder.Append(">");
                }
                else
                {
                    builder.AppendFormat("{0}>", PresentationNamespace);
                }
                return WriteLine(builder.ToString());
            }
            return false;
        }

        public bool EndContainer(string shapeName)
        {
            return WriteLine(string.Format(CloseTagFormat, shapeName));
        }

        /// <summary>
        /// Flushes buffered text but does not dispose the StreamWriter, so the stream stays open
        /// for its owner.
        /// </summary>
        public void Dispose()
        {
            if (Writer != null)
            {
                Writer.Flush();
                Writer = null;
            }
        }
    }
}
