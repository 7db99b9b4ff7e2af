using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CADImport;
using CADImport.Export.DirectCADtoDXF;
using CADImport.Export.SimpleCADtoDXF;
using Xunit;

namespace CADImport.Tests
{
    // DXF writing: the library's CADtoDXF (the whole drawing, with its trial watermark block), the
    // simple writer DXFExport, and the metafile demo (002 MetafileApp.DemoForm) driven from its start
    // through its own handlers. Every written file is read back with the project's DXF reader.
    public class DxfWritingTests
    {
        static CADImage Load(string path)
        {
            CADImage img = CADImage.CreateImageByExtension(path);
            img.LoadFromFile(path);
            return img;
        }

        static CADEntity[] Entities(CADImage img)
        {
            // This assumes the loaded file has a current layout.
            return img.CurrentLayout.Entities.Cast<CADEntity>().ToArray();
        }

        [Fact]
        public void CADtoDXFWritesTheDrawingWithTheTrialBlock()
        {
            CADImage src = Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "drawing.dxf"));
            string file = CoreTests.TempFile("copy.dxf");
            new CADtoDXF(src).SaveToFile(file);
            byte[] written = File.ReadAllBytes(file);
            Assert.Equal((byte)'9', written[0]); // no byte-order mark before the first group code
            // AC1015 is the R2000 version string in the header.
            Assert.Contains("AC1015", File.ReadAllText(file));
            using (MemoryStream ms = new MemoryStream())
            {
                new CADtoDXF(src).SaveToStream(ms);
                // Saving to a stream must give the same bytes as saving to a file.
                Assert.Equal(written, ms.ToArray());
            }

            // The written file is read back to check that each entity survives the round trip.
            CADImage img = Load(file);
            CADEntity[] ents = Entities(img);
            CADLine wall = ents.OfType<CADLine>().Single(l => l.Layer.Name == "Walls");
            Assert.Equal(100, wall.Point1.X, 6);
            Assert.Equal(Color.Red.ToArgb(), wall.Layer.Color.ToArgb());
            Assert.Equal(10, ents.OfType<CADCircle>().Single(c => !(c is CADArc)).Radius, 6);
            Assert.Equal("Hello", ents.OfType<CADText>().Single(t => !(t is CADAttrib) && !(t is CADAttdef)).Text);
            Assert.Single(ents.OfType<CADMText>());
            Assert.Single(ents.OfType<CADDimension>());
            Assert.Single(ents.OfType<CADHatch>());
            Assert.Single(ents.OfType<CADSpline>());
            Assert.Single(ents.OfType<CADLWPolyLine>());
            CADInsert[] inserts = ents.OfType<CADInsert>().Where(i => i.GetType() == typeof(CADInsert)).ToArray();
            Assert.Equal(new[] { "D20", "D60" }, inserts.Where(i => i.Block.Name == "DOOR")
                .Select(d => d.Attribs.Cast<CADAttrib>().Single(a => a.Tag == "TAG").Value).OrderBy(v => v).ToArray());

            // Unregistered: a 3 x 3 grid of the "defender" block with the trial notice.
            Assert.Equal(9, inserts.Count(i => i.Block.Name == "defender"));
            CADMText notice = img.Converter.BlockByName("defender").Entities.Cast<CADEntity>().OfType<CADMText>().Single();
            Assert.Contains("Trial version", notice.Text);
        }

        [Fact]
        public void SimpleWriterWritesTheEntitiesItIsGivenInR2000AndR14()
        {
            // autoCADVer is static (the demo's R14 box sets it), so it is put back afterwards.
            AutoCADVersion before = DXFExport.autoCADVer;
            try
            {
                foreach (AutoCADVersion version in new[] { AutoCADVersion.R2000, AutoCADVersion.R14 })
                {
                    // The loop sets the static version itself and restores it in the finally
                    // block.
                    DXFExport.autoCADVer = version;
                    DXFExport export = new DXFExport();
                    DXFData data = new DXFData();
                    // A dash of 5 and a gap of 2 (gaps are negative). The linetype is added before
                    // the circle that names it through data.text.
                    export.AddLType("_DASH", new float[] { 5, -2 });
                    // Block B is defined before anything inserts it.
                    export.BeginBlock("B");
                    data.radius = 2;
                    export.AddCircle(data);
                    export.EndBlock();

                    export.SetLayerByString("Parts");
                    // The DXFData is reused, so it is cleared between entities to keep earlier
                    // fields from carrying over.
                    data.Clear();
                    data.color = DXFExport.ColorToDXF(Color.Red);
                    data.point = new DXFPoint(10, 10, 0);
                    data.point1 = new DXFPoint(20, 30, 0);
                    export.AddLine(data);
                    data.Clear();
                    data.text = "_DASH";
                    data.point = new DXFPoint(50, 50, 0);
                    data.radius = 25;
                    export.AddCircle(data);
                    // Not cleared: the arc keeps the circle's centre, its radius of 25 and its
                    // _DASH linetype.
                    data.startAngle = -90;
                    data.endAngle = 90;
                    export.AddArc(data);
                    data.Clear();
                    data.height = 5;
                    data.text = "DXF Exporter";
                    data.point = new DXFPoint(5, 80, 0);
                    export.AddText(data);
                    data.Clear();
                    data.points = new ArrayList();
                    data.points.Add(new ArrayList { new DXFPoint(0, 0, 0), new DXFPoint(10, 5, 0), new DXFPoint(20, 0, 0) });
                    export.AddPolyLine(data, 0);
                    data.Clear();
                    data.point = new DXFPoint(80, 10, 0);
                    data.point1 = new DXFPoint(120, 30, 0);
                    export.AddRectangle(data);
                    // The layer is set directly here, unlike the line's layer, which was set by
                    // name.
                    export.CurrentLayer = new DXFLayer("Blocks");
                    data.Clear();
                    data.text = "B";
                    data.point = new DXFPoint(70, -30, 0);
                    // The insert scales the block by 3, but the circle inside the block keeps its
                    // radius of 2 when read back.
                    data.scale = new DXFPoint(3, 3, 1);
                    export.Insert(data);

                    string file = CoreTests.TempFile("simple.dxf");
                    export.SaveToFile(file);
                    StringWriter text = new StringWriter();
                    export.SaveToStream(text);
                    Assert.Equal(File.ReadAllText(file), text.ToString());
                    Assert.Contains(version == AutoCADVersion.R14 ? "AC1014" : "AC1015", text.ToString());

                    CADEntity[] ents = Entities(Load(file));
                    CADLine line = Assert.Single(ents.OfType<CADLine>());
                    Assert.Equal("Parts", line.Layer.Name);
                    Assert.Equal(Color.Red.ToArgb(), line.Color.ToArgb());
                    Assert.Equal(30, line.Point1.Y, 6);
                    CADCircle circle = Assert.Single(ents.OfType<CADCircle>(), c => !(c is CADArc));
                    Assert.Equal(25, circle.Radius, 6);
                    Assert.Equal("_DASH", circle.LineType.Name);
                    CADArc arc = Assert.Single(ents.OfType<CADArc>());
                    // The start angle of -90 reads back as -90 + 360 = 270.
                    Assert.Equal(270, arc.StartAngle, 6);
                    Assert.Equal(90, arc.EndAngle, 6);
                    Assert.Equal("DXF Exporter", Assert.Single(ents.OfType<CADText>()).Text);
                    CADLWPolyLine[] polys = ents.OfType<CADLWPolyLine>().ToArray();
                    // The polyline has 3 vertices and the rectangle has 4; both read back as
                    // lightweight polylines.
                    Assert.Equal(new[] { 3, 4 }, polys.Select(p => p.Entities.Count).OrderBy(n => n).ToArray());
                    CADInsert insert = Assert.Single(ents.OfType<CADInsert>());
                    Assert.Equal("Blocks", insert.Layer.Name);
                    Assert.Equal(3, insert.Scale.X, 6);
                    Assert.Equal(2, Assert.Single(insert.Block.Entities.Cast<CADEntity>().OfType<CADCircle>()).Radius, 6);
                }
            }
            finally
            {
                // This runs even when an assertion fails, so other tests never see R14 left
                // behind.
                DXFExport.autoCADVer = before;
            }
        }

        // Runs one of the form's handlers; a timer answers each window it opens: a file dialog
        // (given the name beforehand) with its Open/Save button, others (nag dialog, message box)
        // with OK. Returns the captions and message texts seen.
        static List<string> Run(Form form, string dialogField, string fileName, Action act, List<string> seen = null)
        {
            // Callers can pass a list to collect from several runs.
            seen = seen ?? new List<string>();
            if (dialogField != null)
                ((FileDialog)typeof(MetafileApp.DemoForm).GetField(dialogField, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form)).FileName = fileName;
            // A Windows Forms timer ticks on the UI thread, so it only fires while a modal dialog
            // or DoEvents pumps messages.
            using (Timer timer = new Timer())
            {
                timer.Interval = 100;
                timer.Tick += delegate
                {
                    // The list is copied first because answering a window can close it and change
                    // OpenForms during the loop. The demo form and hidden forms are skipped.
                    foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f != form && f.Visible).ToArray())
                    {
                        // Only some dialogs have a msgbox_text field; for the others only the
                        // caption is recorded.
                        FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                        seen.Add(f.Text + (text == null ? "" : "|" + text.GetValue(f)));
                        // Answered after this tick, so the timer still runs if the answer opens a window.
                        Form answered = f;
                        f.BeginInvoke((Action)delegate
                        {
                            // File dialogs are answered with their accept button; other windows
                            // are closed by setting DialogResult.
                            if (answered.AcceptButton != null)
                                answered.AcceptButton.PerformClick();
                            else
                                answered.DialogResult = DialogResult.OK;
                        });
                    }
                };
                timer.Start();
                act();
            }
            return seen;
        }

        static List<string> Click(Form form, string handler, string dialogField, string fileName)
        {
            MethodInfo m = typeof(MetafileApp.DemoForm).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance);
            // Handlers are called as the form's events call them: with the form as sender and
            // empty EventArgs.
            return Run(form, dialogField, fileName, delegate { m.Invoke(form, new object[] { form, EventArgs.Empty }); });
        }

        [Fact]
        public void MetafileDemoFromItsStartWritesItsDxfFiles()
        {
            string dir = Path.GetDirectoryName(CoreTests.TempFile("x"));
            string direct = Path.Combine(dir, "direct.dxf"), dims = Path.Combine(dir, "dims.dxf"),
                axes = Path.Combine(dir, "3d.dxf"), r14File = Path.Combine(dir, "direct14.dxf");
            using (MetafileApp.DemoForm form = new MetafileApp.DemoForm())
            {
                // Start: Load registers, Shown opens the trial nag dialog, the first Paint records the picture.
                List<string> start = new List<string>();
                Run(form, null, null, delegate
                {
                    form.Show();
                    // This waits at most 40 x 50 ms = 2 s for the exporter to be built and the nag
                    // dialog to appear.
                    for (int i = 0; i < 40 && (form.MetaExporter == null || start.Count == 0); i++)
                    {
                        Application.DoEvents();
                        System.Threading.Thread.Sleep(50);
                    }
                }, start);
                Assert.Contains(start, s => s.Contains("trial version"));
                Assert.NotNull(form.MetaExporter);

                Click(form, "MakeDXFDirectly", "dxfSaveDialog", direct);
                Click(form, "button3_Click", "dxfSaveDialog", dims);
                Click(form, "button4_Click", "dxfSaveDialog", axes);
                // The R14 box switches every later export to AC1014.
                CheckBox r14 = (CheckBox)typeof(MetafileApp.DemoForm).GetField("autoCADVersionCheckBox", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                // This checkbox sets the writer's static version, so it is unticked again before
                // the EMF buttons run.
                r14.Checked = true;
                Click(form, "MakeDXFDirectly", "dxfSaveDialog", r14File);
                r14.Checked = false;

                // The EMF buttons write their files (empty under Mono: libgdiplus records nothing).
                foreach (string handler in new[] { "MakeDemoEmf", "btnFormToEmf", "button1_Click", "button2_Click" })
                {
                    string emf = Path.Combine(dir, handler + ".emf");
                    Click(form, handler, "emfSaveDialog", emf);
                    // Only existence is checked, because the files may be empty.
                    Assert.True(File.Exists(emf), handler);
                }

                Assert.Contains(Click(form, "About_click", null, null), s => s.Contains("DXF Export .NET") && s.Contains("www.exportdemo.example"));
                Click(form, "Exit_click", null, null);
                // Exit hides the form; the using block still disposes it.
                Assert.False(form.Visible);
            }

            // Read back once the program is closed (with a form open, loading shows the trial notice).
            CADEntity[] ents = Entities(Load(direct));
            // Six inserts: three of block 1 and one each of blocks 2, 3 and 4.
            Assert.Equal(new[] { "1", "1", "1", "2", "3", "4" }, ents.OfType<CADInsert>().Select(i => i.Block.Name).OrderBy(n => n).ToArray());
            Assert.Equal("DXF Exporter", ents.OfType<CADText>().Single().Text);
            Assert.Equal(45, ents.OfType<CADCircle>().Single(c => !(c is CADArc)).Radius, 6);
            Assert.Single(ents.OfType<CADArc>());
            Assert.Single(ents.OfType<CADLine>());
            Assert.Equal(2, ents.OfType<CADLWPolyLine>().Count()); // polyline and rectangle
            Assert.Single(ents.OfType<CADInsert>().First(i => i.Block.Name == "3").Block.Entities.Cast<CADEntity>().OfType<CADHatch>());

            // The dimensions button writes four dimensions.
            Assert.Equal(4, Entities(Load(dims)).OfType<CADDimension>().Count());

            ents = Entities(Load(axes));
            Assert.Equal(3, ents.OfType<CADLine>().Count());
            // The 3D axes reach Z = 100, so the Z values are written too.
            Assert.Equal(100, ents.OfType<CADLine>().Max(l => l.Point1.Z), 6);
            Assert.Equal(5, ents.OfType<CADHatch>().Count());

            // Unticked, as the form starts, the box leaves every export at R2000; ticked, R14.
            Assert.All(new[] { direct, dims, axes }, f => Assert.Contains("AC1015", File.ReadAllText(f)));
            Assert.Contains("AC1014", File.ReadAllText(r14File));
            // The R14 file holds the same six inserts as the R2000 one.
            Assert.Equal(6, Entities(Load(r14File)).OfType<CADInsert>().Count());
        }
    }
}
