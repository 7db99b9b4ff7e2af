/*
 * Drives CADViewerControl from test code through reflection. Get and Call reach the control's
 * non-public fields and handlers. Click feeds a toolbar button into the control's ToolBarClick
 * handler. Picture renders the current view into a bitmap so pixel colours can be counted. Host
 * runs each job on the UI thread inside a real message loop and rethrows any failure after the
 * loop ends, while Answer, ticking every 100 ms, closes whatever modal window the job has opened.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using CADImport.CADImportControls;
using CADImport.FaceModule;
using Xunit;

namespace CADImport.Tests
{
    // The embeddable viewer (CADViewerControl) docked in a form, as the README's example hosts it,
    // with Data/drawing.dxf open: a red line on layer Walls, a blue circle on layer Doors, texts and
    // two layouts. Each job goes through the control's own handlers (toolbar clicks, key, tree and
    // layer-list events). A timer answers the modal windows they open as a user would: the
    // evaluation notice and the layer and raster-size dialogs through their accept buttons, a file
    // dialog by typing the name into its box and pressing its Save button.
    public class ViewerControlTests
    {
        /// <summary>
        /// Matches instance members of either visibility; static members are not found, so Get or
        /// Call on one fails with a null reference.
        /// </summary>
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        /// <summary>
        /// Looks the field up on the object's runtime type; reflection does not return private
        /// fields declared only on a base class, so the name must belong to that type.
        /// </summary>
        static T Get<T>(object o, string field) { return (T)o.GetType().GetField(field, Any).GetValue(o); }

        /// <summary>
        /// GetMethod throws if the name is overloaded, and Invoke wraps anything the method throws
        /// in a TargetInvocationException, which Host then rethrows as it is.
        /// </summary>
        static object Call(object o, string method, params object[] args) { return o.GetType().GetMethod(method, Any).Invoke(o, args); }

        static void Click(CADViewerControl v, string button)
        {
            // The control is passed as the sender, and the button is the private toolbar field
            // with the given name.
            Call(v, "ToolBarClick", v, new ToolBarButtonClickEventArgs(Get<ToolBarButton>(v, button)));
        }

        /// <summary>
        /// Clearing to black first means only what DrawCADImage paints carries colour, so red and
        /// blue counts measure the drawing alone; the size follows the picture box's current size.
        /// </summary>
        static Bitmap Picture(CADViewerControl v)
        {
            Control box = v.ViewerCADPictureBox;
            Bitmap bmp = new Bitmap(box.Width, box.Height);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.Black);
                v.DrawCADImage(g, box);
            }
            return bmp;
        }

        /// <summary>
        /// saveAs is the name typed into any file dialog the job opens; it stays null for jobs that
        /// open none.
        /// </summary>
        static void Host(Action<CADViewerControl> job, string saveAs = null)
        {
            Exception error = null;
            using (Form form = new Form { ClientSize = new Size(900, 700) })
            using (Timer answer = new Timer { Interval = 100 })
            {
                // Docked to fill, so the picture box gets its size from the 900 by 700 client
                // area.
                CADViewerControl v = new CADViewerControl { Dock = DockStyle.Fill };
                form.Controls.Add(v);
                // Ticks keep arriving while a modal dialog runs its own loop, which is how a
                // dialog opened by the job gets answered while the job waits on it.
                answer.Tick += delegate { Answer(form, v, saveAs); };
                // Shown fires once the form is displayed, so loading and the job see real control
                // sizes, and the job runs inside the message loop.
                form.Shown += delegate
                {
                    // Catching keeps the exception from escaping Application.Run, and the finally
                    // closes the form so the loop ends even when the job fails.
                    try
                    {
                        v.InFileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "drawing.dxf");
                        v.LoadFile(v.InFileName);
                        job(v);
                    }
                    catch (Exception e) { error = e; }
                    finally { form.Close(); }
                };
                // The timer is started before Run, but its ticks are only handled once the loop is
                // running.
                answer.Start();
                Application.Run(form);
            }
            // ExceptionDispatchInfo rethrows the stored exception on the test thread with its
            // original stack trace.
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>
        /// Answers at most one window per tick; a dialog opened from inside another is handled on a
        /// later tick.
        /// </summary>
        static void Answer(Form host, CADViewerControl v, string saveAs)
        {
            foreach (Form f in Application.OpenForms)
            {
                // Only a visible modal window other than the host is answered.
                if (f == host || !f.Visible || !f.Modal)
                    continue;
                // A file dialog is recognised by its private file-name box: if that box sits on
                // form f, f is this dialog.
                foreach (string name in new[] { "dlgSaveImg", "dlgSaveDXF" })
                {
                    FileDialog dlg = Get<FileDialog>(v, name);
                    ComboBox box = (ComboBox)typeof(FileDialog).GetField("fileNameComboBox", Any).GetValue(dlg);
                    if (box.FindForm() == f)
                    {
                        // Typing the name and clicking the dialog's own Save button takes the same
                        // path as a user would.
                        box.Text = saveAs;
                        ((Button)typeof(FileDialog).GetField("openSaveButton", Any).GetValue(dlg)).PerformClick();
                        return;
                    }
                }
                // Any other modal window is accepted through its accept button, or closed by
                // setting DialogResult to OK.
                if (f.AcceptButton != null)
                    f.AcceptButton.PerformClick();
                else
                    f.DialogResult = DialogResult.OK;
                return;
            }
        }

        [Fact]
        public void OpensZoomsFitsPansAndRotates()
        {
            Host(v =>
            {
                // The first status-bar panel begins with the name of the open file.
                Assert.StartsWith("drawing.dxf", v.StatusBarPanel.Panels[0].Text);
                Assert.True(CoreTests.Count(Picture(v), CoreTests.Blue) > 100);
                float left = v.LeftImagePosition, top = v.TopImagePosition;
                // From scale 1, zoom in gives 2 and two zoom-outs give 1 then 0.5; default size
                // returns to 1 and to the starting left position.
                Click(v, "tlbZoomIn");
                Assert.Equal(2f, v.ImageScale);
                Click(v, "tlbZoomOut");
                Click(v, "tlbZoomOut");
                Assert.Equal(0.5f, v.ImageScale);
                Click(v, "tlbDefSize");
                Assert.Equal(1f, v.ImageScale);
                Assert.Equal(left, v.LeftImagePosition, 1);
                // The test expects Right to raise LeftImagePosition by 10, and Shift+Up to lower
                // TopImagePosition by 20.
                Call(v.ViewerCADPictureBox, "OnKeyDown", new KeyEventArgs(Keys.Right));
                Call(v.ViewerCADPictureBox, "OnKeyDown", new KeyEventArgs(Keys.Up | Keys.Shift));
                Assert.Equal(left + 10, v.LeftImagePosition, 1);
                Assert.Equal(top - 20, v.TopImagePosition, 1);

                double w = v.Image.AbsWidth, h = v.Image.AbsHeight;
                // A quarter turn swaps AbsWidth and AbsHeight, and the opposite turn restores
                // them; the angle button then gives a width different at three decimals.
                Click(v, "tlbRotateLeft");
                Assert.Equal(h, v.Image.AbsWidth, 3);
                Assert.Equal(w, v.Image.AbsHeight, 3);
                Click(v, "tlbRotateRight");
                Assert.Equal(w, v.Image.AbsWidth, 3);
                Click(v, "tlbAngle");
                Assert.NotEqual(w, v.Image.AbsWidth, 3);
                Assert.True(CoreTests.Count(Picture(v), CoreTests.Blue) > 100);
            });
        }

        [Fact]
        public void SwitchesLayoutsAndHidesALayer()
        {
            Host(v =>
            {
                // The layouts combo has one item per layout; index 1 selects another layout, and
                // index 0 brings back the same model layout object.
                ComboBox layouts = Get<ComboBox>(v, "cbLayouts");
                Assert.Equal(v.Image.LayoutsCount, layouts.Items.Count);
                CADLayout model = v.Image.CurrentLayout;
                layouts.SelectedIndex = 1;
                Assert.NotSame(model, v.Image.CurrentLayout);
                layouts.SelectedIndex = 0;
                Assert.Same(model, v.Image.CurrentLayout);

                Click(v, "tlbLay");
                CADImport.FaceModule.ListControl list = v.LayerForm.LayerList;
                // The layer list holds four cells per layer, and the name is the first cell of
                // each row, so the search steps by 4; it relies on a Walls layer being present.
                Assert.Equal(v.Image.LayersCount * 4, list.Items.Count);
                int walls = 0;
                while (list.Items[walls].Text != "Walls")
                    walls += 4;
                Assert.True(CoreTests.Count(Picture(v), CoreTests.Red) > 100);
                // Selecting the cell after the name toggles the layer's visibility, so the second
                // identical call shows Walls again.
                Call(v, "LayerForm_SelectItemEvent", null, new ListEventSelectArgs(walls + 1));
                Assert.Equal(0, CoreTests.Count(Picture(v), CoreTests.Red));
                Assert.True(CoreTests.Count(Picture(v), CoreTests.Blue) > 100);
                Call(v, "LayerForm_SelectItemEvent", null, new ListEventSelectArgs(walls + 1));
                Assert.True(CoreTests.Count(Picture(v), CoreTests.Red) > 100);
            });
        }

        [Fact]
        public void EntityTreeHidesSelectsAndEditsAnEntity()
        {
            Host(v =>
            {
                TreeNode circle = null;
                // A node's Tag, converted to ulong, indexes Converter.Entities; if there are
                // several circles, the last one found is kept.
                foreach (TreeNode n in v.EntityTree.Nodes[1].Nodes)
                    if (v.Image.Converter.Entities[Convert.ToUInt64(n.Tag)] is CADCircle)
                        circle = n;
                int blue = CoreTests.Count(Picture(v), CoreTests.Blue);
                // Unchecking hides the circle, so more than 200 blue pixels go; checking it again
                // restores exactly the first count.
                circle.Checked = false;
                Assert.True(CoreTests.Count(Picture(v), CoreTests.Blue) < blue - 200);
                circle.Checked = true;
                Assert.Equal(blue, CoreTests.Count(Picture(v), CoreTests.Blue));

                v.EntityTree.SelectedNode = circle;
                // Selecting the node puts an ObjCircle in the property grid, and changing its
                // Radius changes the drawn circle.
                ObjCircle props = Assert.IsType<ObjCircle>(v.EntityPropertyGrid.SelectedObject);
                props.Radius *= 2;
                Assert.True(CoreTests.Count(Picture(v), CoreTests.Blue) > blue + 200);

                // An insert's nodes hold its attributes first, then its block's entities.
                TreeNode door = null;
                CADInsert ins = null;
                foreach (TreeNode n in v.EntityTree.Nodes[1].Nodes)
                    if (v.Image.Converter.Entities[Convert.ToUInt64(n.Tag)] is CADInsert i && i.Attribs.Count > 0)
                    {
                        door = n;
                        ins = i;
                    }
                // With the attributes first, the node at index Attribs.Count is the block's first
                // entity.
                TreeNode doorLine = door.Nodes[ins.Attribs.Count];
                doorLine.Checked = false;
                Assert.False(ins.Block.Entities[0].Visibility);
                Assert.True(ins.Attribs[0].Visibility);
                doorLine.Checked = true;
                Assert.True(ins.Block.Entities[0].Visibility);
                v.EntityTree.SelectedNode = door;
                Assert.Equal(ins.Point.X, Assert.IsType<ObjInsert>(v.EntityPropertyGrid.SelectedObject).Left);
            });
        }

        // In selection mode each tree node clicked selects its entity in place of the one before.
        [Fact]
        public void EntityTreeNodeSelectsItsEntity()
        {
            Host(v =>
            {
                // Turns on selection mode, so a tree selection selects the entity in the drawing.
                Click(v, "tlbSelObject");
                TreeNode wall = null, circle = null;
                foreach (TreeNode n in v.EntityTree.Nodes[1].Nodes)
                {
                    CADEntity ent = v.Image.Converter.Entities[Convert.ToUInt64(n.Tag)];
                    if (ent is CADCircle)
                        circle = n;
                    else if (ent is CADLine && ent.Layer.Name == "Walls")
                        wall = n;
                }
                foreach (TreeNode node in new[] { wall, circle })
                {
                    v.EntityTree.SelectedNode = node;
                    CADEntity selected = Assert.Single(v.Image.SelectedEntities);
                    Assert.Same(v.Image.Converter.Entities[Convert.ToUInt64(node.Tag)], selected);
                    Assert.True(selected.Selected);
                }
                // After the circle is selected, the wall line is no longer selected.
                Assert.False(v.Image.Converter.Entities[Convert.ToUInt64(wall.Tag)].Selected);
            });
        }

        // The SHX/TTF button reopens the drawing (refilling the layer list of a dialog never shown)
        // with the other fonts.
        [Fact]
        public void SwitchesShxAndTtfFontsByReopening()
        {
            Host(v =>
            {
                // The button replaces Image with a new object, and each click flips SHX and
                // TrueType use to opposite values.
                CADImage before = v.Image;
                Click(v, "tlbSHX");
                Assert.NotSame(before, v.Image);
                Assert.False(v.Image.Converter.SHXSettings.UseSHXFonts);
                Assert.True(v.Image.Converter.SHXSettings.UseTTFFonts);
                Assert.Equal(v.Image.LayersCount * 4, v.LayerForm.LayerList.Items.Count);
                Click(v, "tlbSHX");
                Assert.True(v.Image.Converter.SHXSettings.UseSHXFonts);
                Assert.False(v.Image.Converter.SHXSettings.UseTTFFonts);
            });
        }

        [Fact]
        public void SavesThePictureAsImageAndAsDxf()
        {
            string bmp = CoreTests.TempFile("view.bmp");
            // The timer types this path into the image save dialog, and the file is read once Host
            // returns.
            Host(v => v.SaveAsImage(), bmp);
            using (Bitmap saved = new Bitmap(bmp))
                Assert.True(CoreTests.Count(saved, CoreTests.Blue) > 100);

            string dxf = CoreTests.TempFile("view.dxf");
            // The saved DXF is loaded again and must still contain a circle.
            Host(v => v.SaveAsDXF(), dxf);
            CADImage back = CADImage.CreateImageByExtension(dxf);
            back.LoadFromFile(dxf);
            bool circle = false;
            for (int i = 0; i < back.Converter.Entities.Count; i++)
                circle |= back.Converter.Entities[i] is CADCircle;
            Assert.True(circle);
        }

        // The host saves the control's protection settings with FaceModule.SaveSettings and hands
        // what it loads back to the control: "Type_license" = "floating" switches to the floating
        // licence and fills its form (host, port, application); any other value switches back to
        // registration.
        [Fact]
        public void SavesAndLoadsTheSettings()
        {
            Host(v =>
            {
                SortedList list = new SortedList();
                // SortedList.Add throws on a duplicate key, so NewProtectionSettings must not
                // already have added these keys.
                v.NewProtectionSettings(list);
                list.Add("Type_license", "floating");
                list.Add("Host", "licences.example");
                list.Add("Port", "7000");
                // The application the dialog names is the one it takes back.
                list.Add("Application", v.FloatingRegistrationForm.App);
                // A save and load through the ini file keeps the entry count.
                SaveSettings file = new SaveSettings(CoreTests.TempFile("viewer.ini"));
                file.SaveOptions(list);
                SortedList loaded = file.LoadOptions();
                Assert.Equal(list.Count, loaded.Count);
                // Protection.LicenseType is process-wide state, so it is put back in the finally
                // to leave later tests unaffected.
                LicenseType before = Protection.LicenseType;
                try
                {
                    v.SaveProtectionSettings(loaded);
                    Assert.Equal(LicenseType.Floating, Protection.LicenseType);
                    Assert.Equal("licences.example", v.FloatingRegistrationForm.Host);
                    // The port string is expected back as the integer 7000.
                    Assert.Equal(7000, v.FloatingRegistrationForm.Port);
                    Assert.Equal(list["Application"], v.FloatingRegistrationForm.App);
                }
                finally
                {
                    v.SaveProtectionSettings(new SortedList { { "Type_license", "registered" } });
                    Assert.Equal(LicenseType.Register, Protection.LicenseType);
                    Protection.LicenseType = before;
                }
            });
        }
    }
}
