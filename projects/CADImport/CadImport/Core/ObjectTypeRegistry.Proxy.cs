using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using CADImport;
using CADImport.FaceModule;

namespace CadImport.Core
{
    internal abstract partial class ObjectTypeRegistry
    {
        #region proxy graphics

        /// <summary>
        /// Reads little-endian values from a byte stream at a bit position that need not be at a
        /// byte boundary (proxy graphics sit inside the bit-coded object data).
        /// </summary>
        private sealed class ByteCursor
        {
            private readonly byte[] data;
            private readonly int length;
            internal long Bit;

            internal ByteCursor(MemoryStream s, long bit)
            {
                // GetBuffer gives the stream's own array, which can be longer than the data.
                // Length, not the array length, is the limit.
                data = s.GetBuffer();
                length = (int)s.Length;
                Bit = bit;
            }

            internal byte Byte()
            {
                // Bits are taken most significant first. At Bit 13 the byte is (data[1] << 5 |
                // data[2] >> 3) & 0xFF, so an unaligned read also needs the next byte.
                long i = Bit >> 3;
                int shift = (int)(Bit & 7);
                if (i >= length || (shift != 0 && i + 1 >= length))
                {
                    throw new EndOfStreamException("DWG: proxy graphics past the end of the data");
                }
                int v = data[i];
                if (shift != 0)
                {
                    v = ((v << shift) | (data[i + 1] >> (8 - shift))) & 0xFF;
                }
                Bit += 8;
                return (byte)v;
            }

            internal byte[] Bytes(int n)
            {
                byte[] b = new byte[n];
                for (int i = 0; i < n; i++)
                {
                    b[i] = Byte();
                }
                return b;
            }

            internal int Int()
            {
                // BitConverter follows the machine's byte order, which is little-endian on the
                // usual platforms.
                return BitConverter.ToInt32(Bytes(4), 0);
            }

            internal double Double()
            {
                return BitConverter.ToDouble(Bytes(8), 0);
            }

            internal DPoint Point()
            {
                double x = Double();
                double y = Double();
                double z = Double();
                return new DPoint(x, y, z);
            }

            /// <summary>A zero-ended text padded to a multiple of four bytes.</summary>
            internal string Text(Encoding enc)
            {
                List<byte> b = new List<byte>();
                int n = 0;
                byte c;
                while ((c = Byte()) != 0)
                {
                    b.Add(c);
                    n++;
                }
                // The count includes the terminating zero. Padding then reaches a multiple of
                // four: "AB" takes 3 bytes plus 1 pad, "ABC" takes 4 and none, an empty text 1
                // plus 3.
                n++;
                while ((n & 3) != 0)
                {
                    Byte();
                    n++;
                }
                // The terminating zero and the padding are not part of the text.
                return enc.GetString(b.ToArray());
            }
        }

        /// <summary>
        /// Parses the proxy graphics at bit position pos of stream into proxy: RL size of the
        /// whole (with this field), RL count, then records of RL size, RL type and data. Circles,
        /// arcs, polylines, polygons and texts become entities of the proxy in the colour the
        /// colour records set; the other records are passed over. pos ends after the graphics.
        /// </summary>
        internal static void ParseProxyGraphics(CADProxy proxy, MemoryStream stream, ref long pos, CADConverter conv)
        {
            ByteCursor c = new ByteCursor(stream, pos);
            long start = pos;
            int size = c.Int();
            // Size is in bytes and counts from the size field itself, so the end is start plus
            // size * 8 bits.
            long end = start + ((long)size << 3);
            int count = c.Int();
            System.Drawing.Color color = CADConst.clByLayer;
            Encoding enc = Encoding.Default;
            try
            {
                // Stops at the record count or at the end, whichever comes first.
                for (int i = 0; i < count && c.Bit < end; i++)
                {
                    long recStart = c.Bit;
                    int recSize = c.Int();
                    // A record shorter than 8 bytes cannot hold its own size and type; parsing
                    // stops there.
                    if (recSize < 8)
                    {
                        break;
                    }
                    int type = c.Int();
                    CADEntity ent = null;
                    switch (type)
                    {
                        case 2:
                            {
                                CADCircle circle = new CADCircle();
                                circle.Point = c.Point();
                                circle.Radius = c.Double();
                                SetExtrusion(circle, c.Point());
                                ent = circle;
                                break;
                            }
                        case 3:
                            // Type 3 is a circle through three points.
                            ent = CircleByPoints(c.Point(), c.Point(), c.Point(), false);
                            break;
                        case 4:
                            {
                                CADArc arc = new CADArc();
                                arc.Point = c.Point();
                                arc.Radius = c.Double();
                                SetExtrusion(arc, c.Point());
                                DPoint v = c.Point();
                                // Type 4: centre, radius, normal, start vector, then sweep in
                                // radians. A negative sweep is turned into a counter-clockwise
                                // span: start vector (0,1) with sweep -π/2 gives start 0 and end
                                // 90.
                                double sweep = c.Double() * 180.0 / Math.PI;
                                double a = Math.Atan2(v.Y, v.X) * 180.0 / Math.PI;
                                arc.StartAngle = sweep >= 0 ? a : a + sweep;
                                arc.EndAngle = sweep >= 0 ? a + sweep : a;
                                ent = arc;
                                break;
                            }
                        case 5:
                            // Type 5 is an arc through three points.
                            ent = CircleByPoints(c.Point(), c.Point(), c.Point(), true);
                            break;
                        case 6:
                        case 7:
                            {
                                CADPolyLine poly = new CADPolyLine();
                                // Types 6 and 7 store a count and then the points; 7 is closed.
                                int n = c.Int();
                                for (int k = 0; k < n; k++)
                                {
                                    CADVertex vx = new CADVertex();
                                    vx.Point = c.Point();
                                    poly.AddEntity(vx);
                                }
                                poly.Closed = type == 7;
                                ent = poly;
                                break;
                            }
                        case 10:
                            {
                                CADText t = new CADText();
                                t.Point = c.Point();
                                SetExtrusion(t, c.Point());
                                DPoint dir = c.Point();
                                t.Height = c.Double();
                                double w = c.Double();
                                // A width factor of 0 is taken as 1.
                                t.XScale = (float)(w == 0 ? 1 : w);
                                t.ObliqueAngle = (float)(c.Double() * 180.0 / Math.PI);
                                t.Rotation = (float)(Math.Atan2(dir.Y, dir.X) * 180.0 / Math.PI);
                                t.Text = c.Text(enc);
                                ent = t;
                                break;
                            }
                        case 11:
                            {
                                CADText t = new CADText();
                                t.Point = c.Point();
                                SetExtrusion(t, c.Point());
                                DPoint dir = c.Point();
                                // Type 11 stores the text before the height, unlike type 10.
                                t.Text = c.Text(enc);
                                c.Int(); // length
                                c.Int(); // raw
                                t.Height = c.Double();
                                double w = c.Double();
                                t.XScale = (float)(w == 0 ? 1 : w);
                                t.ObliqueAngle = (float)(c.Double() * 180.0 / Math.PI);
                                t.Rotation = (float)(Math.Atan2(dir.Y, dir.X) * 180.0 / Math.PI);
                                ent = t;
                                break;
                            }
                        case 14:
                            // A colour record applies to every entity after it until the next one.
                            // Entities before the first take ByLayer.
                            color = CADConst.IntToArgb(c.Int());
                            break;
                    }
                    if (ent != null)
                    {
                        ent.Color = color;
                        // Entities keep their default layer when the proxy has none.
                        if (proxy.Layer != null)
                        {
                            ent.Layer = proxy.Layer;
                        }
                        proxy.AddEntity(ent);
                        // Without a converter, entities are added to the proxy but not loaded.
                        if (conv != null)
                        {
                            conv.Loads(ent);
                        }
                    }
                    // The next record is found from this record's size, whatever the case read, so
                    // unknown types are skipped whole.
                    c.Bit = recStart + ((long)recSize << 3);
                }
            }
            catch (EndOfStreamException)
            {
            }
            // pos always ends at the declared end, even when parsing stopped early.
            pos = end;
        }

        private static void SetExtrusion(CADEntity ent, DPoint normal)
        {
            CADPenLine pen = ent as CADPenLine;
            // Only pen-line entities take a normal. (0,0,1) and (0,0,0) leave the default.
            if (pen != null && !(normal.X == 0 && normal.Y == 0 && (normal.Z == 1 || normal.Z == 0)))
            {
                pen.Extrusion = normal;
            }
        }

        /// <summary>The circle through three points, or the arc from the first to the third.</summary>
        private static CADEntity CircleByPoints(DPoint p1, DPoint p2, DPoint p3, bool arc)
        {
            double ax = p2.X - p1.X, ay = p2.Y - p1.Y;
            double bx = p3.X - p1.X, by = p3.Y - p1.Y;
            // Twice the cross product of the two chords. Near 0 the points are collinear, and a
            // line from the first to the third point is returned.
            double d = 2 * (ax * by - ay * bx);
            if (Math.Abs(d) < 1e-12)
            {
                CADLine line = new CADLine();
                line.Point = p1;
                line.Point1 = p3;
                return line;
            }
            double a2 = ax * ax + ay * ay, b2 = bx * bx + by * by;
            // The circumcentre relative to p1. For (0,0), (2,0), (0,2): d = 8, centre (1,1),
            // radius √2.
            double cx = p1.X + (by * a2 - ay * b2) / d;
            double cy = p1.Y + (ax * b2 - bx * a2) / d;
            // Only x and y enter the computation; the centre takes the first point's z.
            DPoint center = new DPoint(cx, cy, p1.Z);
            double r = Math.Sqrt((p1.X - cx) * (p1.X - cx) + (p1.Y - cy) * (p1.Y - cy));
            if (!arc)
            {
                CADCircle circle = new CADCircle();
                circle.Point = center;
                circle.Radius = r;
                return circle;
            }
            CADArc res = new CADArc();
            res.Point = center;
            res.Radius = r;
            double s = Math.Atan2(p1.Y - cy, p1.X - cx) * 180.0 / Math.PI;
            double e = Math.Atan2(p3.Y - cy, p3.X - cx) * 180.0 / Math.PI;
            // Counter-clockwise when the middle point lies to the left of the chord.
            bool ccw = d > 0;
            res.StartAngle = ccw ? s : e;
            res.EndAngle = ccw ? e : s;
            return res;
        }

        #endregion

        #region loading

        /// <summary>
        /// Loads what the object readers put in the converter, once every object is read, the way
        /// the DXF reader ends: the image definitions, every block (its entities first: polyline
        /// vertices, insert attributes and blocks), then the layouts.
        /// </summary>
        internal static void LoadObjects(CADConverter conv)
        {
            // Marks blocks already loaded, so a block reached through several inserts, or through
            // inserts that lead back to it, is loaded once.
            Dictionary<CADBlock, bool> loaded = new Dictionary<CADBlock, bool>();
            CADGroup images = conv.GetSection(ConvSection.ImageDefs);
            if (images != null && images.Entities != null)
            {
                for (int i = 0; i < images.Entities.Count; i++)
                {
                    // Image definitions are loaded before any block entity.
                    conv.Loads(images.Entities[i]);
                }
            }
            CADGroup blocks = conv.GetSection(ConvSection.Blocks);
            if (blocks != null && blocks.Entities != null)
            {
                for (int i = 0; i < blocks.Entities.Count; i++)
                {
                    LoadBlock(conv, blocks.Entities[i] as CADBlock, loaded);
                }
            }
            for (int i = 0; i < conv.Layouts.Count; i++)
            {
                CADLayout layout = conv.Layouts[i];
                if (layout.paperBlock != null)
                {
                    // A layout's paper block is loaded before the layout.
                    LoadBlock(conv, layout.paperBlock, loaded);
                }
                conv.Loads(layout);
            }
        }

        private static void LoadBlock(CADConverter conv, CADBlock block, Dictionary<CADBlock, bool> loaded)
        {
            if (block == null || loaded.ContainsKey(block))
            {
                return;
            }
            // Marked before its entities are loaded, so an insert inside the block that leads back
            // to it returns at once.
            loaded.Add(block, true);
            CADEntityCollection list = block.EntityList;
            if (list != null)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    LoadEntity(conv, list[i], loaded);
                }
            }
            block.isLoaded = false;
            conv.Loads(block);
        }

        private static void LoadEntity(CADConverter conv, CADEntity ent, Dictionary<CADBlock, bool> loaded)
        {
            if (ent == null)
            {
                return;
            }
            CADPolyLine poly = ent as CADPolyLine;
            if (poly != null && poly.Vertexes != null)
            {
                // Vertices are loaded before their polyline.
                for (int i = 0; i < poly.Vertexes.Count; i++)
                {
                    conv.Loads(poly.Vertexes[i]);
                }
            }
            CADInsert insert = ent as CADInsert;
            if (insert != null)
            {
                // An insert's block and attributes are loaded before the insert itself.
                if (insert.Block != null)
                {
                    LoadBlock(conv, insert.Block, loaded);
                }
                CADEntityCollection attribs = insert.Attribs;
                if (attribs != null)
                {
                    for (int i = 0; i < attribs.Count; i++)
                    {
                        conv.Loads(attribs[i]);
                    }
                }
            }
            conv.Loads(ent);
        }

        #endregion
    }
}
