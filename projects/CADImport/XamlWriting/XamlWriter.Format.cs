using System.Globalization;
using System.Text;

namespace XamlWriting
{
    internal partial class XamlWriter
    {
        private const string CloseEmptyTag = "/>";

        /// <summary>
        /// Writes one line of markup. Returns false once the writer has been disposed.
        /// </summary>
        protected bool WriteLine(string line)
        {
            if (Writer == null)
            {
                return false;
            }
            Writer.WriteLine(line);
            return true;
        }

        /// <summary>
        /// Writes an element without children, such as "&lt;Line X1=\"0\" ... /&gt;". The values are
        /// preformatted attributes, as for BeginContainer. A null shapeName writes nothing and
        /// returns false.
        /// </summary>
        public bool WriteShape(string shapeName, params string[] values)
        {
            if (shapeName == null)
            {
                return false;
            }
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat(OpenTagFormat, shapeName);
            for (int i = 0; i < values.Length; i++)
            {
                builder.AppendFormat("{0} ", values[i]);
            }
            builder.Append(CloseEmptyTag);
            return WriteLine(builder.ToString());
        }

        /// <summary>
        /// Gives name="value". The value is written as it is, so text that may hold markup
        /// characters must be escaped first.
        /// </summary>
        public static string FormatAttribute(string name, string value)
        {
            StringBuilder builder = new StringBuilder(name);
            builder.Append('=');
            builder.Append(Quote);
            builder.Append(value);
            builder.Append(Quote);
            return builder.ToString();
        }

        /// <summary>
        /// Gives name="number" with a point as the decimal separator whatever the current culture.
        /// </summary>
        public static string FormatNumber(string name, double value)
        {
            return FormatAttribute(name, value.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Float values keep their own shortest form (0.1f stays "0.1").
        /// </summary>
        public static string FormatNumber(string name, float value)
        {
            return FormatAttribute(name, value.ToString(CultureInfo.InvariantCulture));
        }
    }
}
