using System.Drawing;
using System.Globalization;
using System.Text;

namespace XamlWriting
{
    internal partial class XamlExporter
    {
        /// <summary>
        /// Opens a Polyline element through the given points, stroked in the current drawing color
        /// and width. The caller closes it with EndContainer("Polyline").
        /// </summary>
        private void BeginShape(PointF[] points)
        {
            StringBuilder data = new StringBuilder();
            for (int i = 0; i < points.Length; i++)
            {
                if (i > 0)
                {
                    data.Append(' ');
                }
                AppendPoint(data, points[i]);
            }
            writer.BeginContainer("Polyline", true,
                XamlWriter.FormatAttribute("Stroke", ColorToString(CurrentDrawingColor.ToArgb())),
                XamlWriter.FormatNumber("StrokeThickness", CurrentDrawingWidth),
                XamlWriter.FormatAttribute("Points", data.ToString()));
        }

        /// <summary>
        /// Opens a Path element with one figure per entry of counts: figure i takes the next
        /// counts[i] points. A count of 0 takes no points (the painter drops parts of fewer than
        /// two points from the array and zeroes their count). The caller closes it with
        /// EndContainer("Path").
        /// </summary>
        private void BeginShape(PointF[] points, int[] counts)
        {
            StringBuilder data = new StringBuilder();
            int index = 0;
            for (int i = 0; i < counts.Length && index < points.Length; i++)
            {
                int last = index + counts[i];
                if (last > points.Length)
                {
                    last = points.Length;
                }
                for (int j = index; j < last; j++)
                {
                    if (data.Length > 0)
                    {
                        data.Append(' ');
                    }
                    // Each figure starts with a move; its other points are line segments.
                    if (j == index)
                    {
                        data.Append("M ");
                    }
                    else if (j == index + 1)
                    {
                        data.Append("L ");
                    }
                    AppendPoint(data, points[j]);
                }
                index = last;
            }
            writer.BeginContainer("Path", true,
                XamlWriter.FormatAttribute("Stroke", ColorToString(CurrentDrawingColor.ToArgb())),
                XamlWriter.FormatNumber("StrokeThickness", CurrentDrawingWidth),
                XamlWriter.FormatAttribute("Data", data.ToString()));
        }

        /// <summary>
        /// Writes the fill property element of the open shape, for example
        /// &lt;Path.Fill&gt;&lt;SolidColorBrush Color="#FF000000" /&gt;&lt;/Path.Fill&gt;,
        /// in the current drawing color.
        /// </summary>
        private void WriteFill(string propertyName)
        {
            writer.BeginContainer(propertyName, true);
            writer.WriteShape("SolidColorBrush",
                XamlWriter.FormatAttribute("Color", ColorToString(CurrentDrawingColor.ToArgb())));
            writer.EndContainer(propertyName);
        }

        private static void AppendPoint(StringBuilder data, PointF point)
        {
            data.Append(point.X.ToString(CultureInfo.InvariantCulture));
            data.Append(',');
            data.Append(point.Y.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// A XAML color: "#AARRGGBB" from an ARGB integer, for example -16777216 gives
        /// "#FF000000".
        /// </summary>
        private static string ColorToString(int argb)
        {
            return "#" + argb.ToString("X8", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Escapes the characters that cannot stand as they are in an attribute value.
        /// </summary>
        private static string EscapeText(string text)
        {
            if (text == null)
            {
                return string.Empty;
            }
            StringBuilder builder = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                switch (c)
                {
                    case '&': builder.Append("&amp;"); break;
                    case '<': builder.Append("&lt;"); break;
                    case '>': builder.Append("&gt;"); break;
                    case '"': builder.Append("&quot;"); break;
                    case '\'': builder.Append("&apos;"); break;
                    default: builder.Append(c); break;
                }
            }
            return builder.ToString();
        }
    }
}
