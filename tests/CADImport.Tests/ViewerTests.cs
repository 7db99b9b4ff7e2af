using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CADImport;
using CADImport.CADImportForms;
using CADImport.FaceModule;
using CADImport.Printing;
using CADImportNetDemos.CADMergeFilesDemo;
using Xunit;
using ListControl = CADImport.FaceModule.ListControl;

namespace CADImport.Tests
{
    // The viewer (007 CADMergeFilesDemo.MainForm) driven through its own handlers: the file given on
    // the command line opens, the zoom button doubles the scale around the box centre, the layer
    // dialog opened from File > Print setup... hides a layer, and the save path writes the picture after the
    // raster-size dialog. Modal dialogs are answered from a timer that runs inside their loop.
    public class ViewerTests
    {
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, Private).GetValue(owner);
        }

        static void Call(object owner, string name, params object[] args)
        {
            owner.GetType().GetMethod(name, Private).Invoke(owner, args);
        }

        // Runs the answer once the dialog of type T is open.
        static void Answer<T>(Action<T> answer) where T : Form
        {
            Timer timer = new Timer();
            timer.Interval = 50;
            timer.Tick += delegate
            {
                T dialog = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                if (dialog == null)
                    return;
                timer.Dispose();
                answer(dialog);
            };
            timer.Start();
        }

        // The picture box's paint handler drawing into a bitmap of the box's size.
        static Bitmap Paint(MainForm form)
        {
            CADPictureBox box = Field<CADPictureBox>(form, "pictureBox");
            Bitmap bmp = new Bitmap(box.Width, box.Height);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.White);
                Call(form, "pictureBox_Paint", box, new PaintEventArgs(g, new Rectangle(Point.Empty, bmp.Size)));
            }
            return bmp;
        }

        [Fact]
        public void ViewerOpensZoomsHidesALayerAndSaves()
        {
            using (MainForm form = new MainForm())
            {
                // Open: the command-line path of MainForm_Load.
                form.LoadFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "drawing.dxf"));
                Assert.NotNull(form.Image);
                using (Bitmap bmp = Paint(form))
                {
                    Assert.True(CoreTests.Count(bmp, CoreTests.Red) > 50);  // the Walls line
                    Assert.True(CoreTests.Count(bmp, CoreTests.Blue) > 50); // circle and doors
                }

                // Zoom in (toolbar button 2): twice the scale, the box centre stays in place.
                ToolBar toolBar = Field<ToolBar>(form, "tlbTool");
                float scale = form.ImageScale, left = form.LeftImagePosition;
                float centre = Field<CADPictureBox>(form, "pictureBox").ClientRectangle.Width / 2f;
                Call(form, "tlbTool_ButtonClick", toolBar, new ToolBarButtonClickEventArgs(toolBar.Buttons[2]));
                Paint(form).Dispose();
                Assert.Equal(2 * scale, form.ImageScale, 4);
                Assert.Equal(centre - (centre - left) * 2, form.LeftImagePosition, 2);
                Call(form, "tlbTool_ButtonClick", toolBar, new ToolBarButtonClickEventArgs(toolBar.Buttons[12]));
                Assert.Equal(1f, form.ImageScale);

                // Layers: File > Print setup... > Layers, a click on the Walls row's "visible" cell hides it.
                Answer<PrintingForm>(setup =>
                {
                    Answer<LayerForm>(dialog =>
                    {
                        ListControl list = dialog.LayerList;
                        int walls = list.Items.IndexOf(list.Items.Single(i => i.Text == "Walls"));
                        list.OnSelectItem(new ArrayList(), new ListEventSelectArgs(walls + 1));
                        dialog.Close();
                    });
                    Field<Button>(setup, "btLayers").PerformClick();
                    setup.Close();
                });
                Field<MenuItem>(form, "print2Item").PerformClick();
                CADLayer wallsLayer = form.Image.Converter.Layers.Cast<CADLayer>().Single(l => l.Name == "Walls");
                Assert.False(wallsLayer.Visible);
                ListControlCollection<ListItem> cells = Field<LayerForm>(form, "layerForm").LayerList.Items;
                Assert.Equal(8, cells[cells.IndexOf(cells.Single(i => i.Text == "Walls")) + 1].ImageIndex); // the hidden bulb
                using (Bitmap bmp = Paint(form))
                {
                    Assert.Equal(0, CoreTests.Count(bmp, CoreTests.Red));
                    Assert.True(CoreTests.Count(bmp, CoreTests.Blue) > 50);
                }

                // Save as PNG: the raster-size dialog is confirmed with its current size.
                string png = CoreTests.TempFile("view.png");
                Answer<SetRasterSizeForm>(dialog => ((Button)dialog.AcceptButton).PerformClick());
                Call(form, "SaveImage", png, ImageFormat.Png);
                using (Bitmap saved = new Bitmap(png))
                {
                    Assert.Equal(0, CoreTests.Count(saved, CoreTests.Red));
                    Assert.True(CoreTests.Count(saved, CoreTests.Blue) > 50);
                }
            }
        }
    }
}
