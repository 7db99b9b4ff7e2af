/*
 * Places a raster picture in the drawing. Point1 to Point3 are the corners ToWorldPoint gives for
 * (Size.X,0), (0,Size.Y) and (Size.X,Size.Y). The picture comes from a shared CADImageDef or is
 * set directly; either way the entity keeps a clone, and OwnsImage decides whether Dispose,
 * SetImageDef and AssignEntity may dispose it or must copy it. Editing goes through AddMarkers,
 * which places four corner grips, and LoadFromPoints, which moves or resizes the image for the
 * grip indexed by api and then hands the entity to the converter.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CADImport.FaceModule;
using System.Drawing.Imaging;
using CADImport.Professional;

namespace CADImport
{
	[Serializable]
	public class CADImageEnt : CADWipeout
	{
		internal Image image;
		internal CADImageDef imageDef;
		internal bool isMonoChrome;
		internal int defaultColor = 0xcc0020;
		internal byte flagsEx;
		private bool transparency;
		private Color transparentColor;
		private Bitmap cachedBitmap;
		/// <summary>
		/// Index of the corner grip being dragged (see LoadFromPoints); -1 when none.
		/// </summary>
		internal int api = -1;

		public byte FlagsEx
		{
			get
			{
				return this.flagsEx;
			}
			set
			{
				this.flagsEx = value;
			}
		}

		public DPoint Point1
		{
			get
			{
				return this.ToWorldPoint(this.Size.X, 0.0);
			}
			set
			{
				this.UVector = value;
			}
		}

		public DPoint Point2
		{
			get
			{
				return this.ToWorldPoint(0.0, this.Size.Y);
			}
			set
			{
				this.VVector = value;
			}
		}

		public DPoint Point3
		{
			get
			{
				return this.ToWorldPoint(this.Size.X, this.Size.Y);
			}
			set
			{
				this.Size = value;
			}
		}

		/// <summary>
		/// True unless the image is the very object held by imageDef.Picture; since SetImageDef and
		/// SetImage store clones, the images they set count as owned.
		/// </summary>
		private bool OwnsImage()
		{
			bool flag = this.imageDef == null;
			if (!flag)
			{
				flag = !(this.image == this.imageDef.Picture);
			}
			return flag;
		}

		private void SetImageDef(CADImageDef value)
		{
			// The old picture is disposed only if owned, so a shared definition's bitmap is not
			// destroyed here.
			if ((this.image != null) && this.OwnsImage())
			{
				CADConst.DisposeObject(image);
				this.image = null;
			}
			this.imageDef = value;
			if ((this.imageDef != null) && (this.imageDef.Picture != null))
			{
				// Takes a private clone, so disposing this entity leaves the definition's bitmap
				// intact.
				this.image = (Image) this.imageDef.Picture.Clone();
				this.ResetPicture();
			}
		}

		public override EntityType EntType
		{
			get
			{
				return EntityType.ImageEnt;
			}
		}

		public CADImageEnt()
		{
			this.transparentColor = Color.White;
			this.arc = 3;
		}

		public Image Picture
		{
			get
			{
				return this.image;
			}
		}
		public CADImageDef ImageDef
		{
			get
			{
				return this.imageDef;
			}
			set
			{
				this.SetImageDef(value);
			}
		}
		/// <summary>
		/// Rotates both axis vectors by the change only, then stores the new angle: going from 30
		/// to 45 turns them by 15, and setting the same value twice turns them by 0 the second
		/// time.
		/// </summary>
		public double Rotate
		{
			get
			{
				return this.BaseOffset;
			}
			set
			{
				double aang = value - this.BaseOffset;
				this.UVector = this.UVector.Rotate(aang);
				this.VVector = this.VVector.Rotate(aang);
				this.BaseOffset = value;
			}
		}

		public bool IsMonoChrome
		{
			get
			{
				return this.isMonoChrome;
			}
			set
			{
                this.isMonoChrome = value;
			}
		}

		/// <summary>
		/// Appends the picture size, giving the base name followed by, for example, 640 x 480.
		/// </summary>
		public override String EntName
		{
			get
			{
				String str = base.EntName;
				if (this.image != null)
				{
					str = String.Format("{0} {1} x {2}", str, this.image.Width, this.image.Height);
				}
				return str;
			}
		}
        /// <summary>
        /// Adds Src into Dst component by component, in place.
        /// </summary>
        public void AddPt(DPoint Src, ref DPoint Dst)
		{
			Dst.X += Src.X;
			Dst.Y += Src.Y;
			Dst.Z += Src.Z;
		}

		internal override bool LoadFromPoints(DPoint[] points, CADConverter converter)
		{
			// The branch is chosen by CADConst.ccv on Point and Point3. In this branch, matching
			// first two points reject the edit; a changed points[0] becomes the new Point, and
			// otherwise Point and Point1 are rebuilt from points[2] and points[3].
			if (!CADConst.ccv(this.Point, this.Point3))
			{
				if (CADConst.ccv(points[0], points[1]))
				{
					return false;
				}
				if (this.Point != points[0])
				{
                    this.Point = points[0];
				}
				else
				{
					this.Point = new DPoint(points[3].X, points[2].Y, points[0].Z);
					if (this.Point1 != points[1])
					{
						this.Point1 = points[1];
					}
					else
					{
						this.Point1 = new DPoint(points[2].X, points[3].Y, points[1].Z);
					}
				}
			}
			else
			{
				// Corners in grip order, so api picks the dragged one; api must hold 0 to 3 here,
				// as -1 would index outside the array.
				DPoint[] corners = new DPoint[] { this.Point3, this.Point, this.Point2, this.Point1 };
				double dx = points[this.api].X - corners[this.api].X;
				double dy = points[this.api].Y - corners[this.api].Y;
				// Keeps the picture's aspect by shrinking one delta. A 200-wide, 100-high picture
				// with delta (10,10) gives ratio 0.5, so dy becomes 5; delta (10,2) gives 2.5, so
				// dx becomes 4. dy 0 makes the ratio infinite and dx 0; both 0 give NaN and
				// nothing changes.
				if (CADConst.respectImageentRatio)
				{
					double ratio = Math.Abs((this.Picture.Height * dx) / (this.Picture.Width * dy));
					if (ratio > 1.0)
					{
						dx /= ratio;
					}
					else if (!double.IsNaN(ratio))
					{
						dy *= ratio;
					}
				}
				switch (this.api)
				{
					case 0:
						// Grip 0 is Point3, opposite Point: the delta adds to Size directly. With
						// the ratio kept, a delta with any negative part becomes fully negative,
						// so both sides shrink together.
						if (CADConst.respectImageentRatio && ((dx < 0.0) || (dy < 0.0)))
						{
							dx = Math.Abs(dx) * -1.0;
							dy = Math.Abs(dy) * -1.0;
						}
						this.Size = new DPoint(this.Size.X + dx, this.Size.Y + dy, this.Size.Z);
						break;

					case 1:
						// Grip 1 is Point itself: the origin moves by the delta and Size shrinks
						// by the same amount.
						if (CADConst.respectImageentRatio && ((dx > 0.0) || (dy > 0.0)))
						{
							dx = Math.Abs(dx);
							dy = Math.Abs(dy);
						}
						this.Point += new DPoint(dx, dy, 0.0);
						this.Size = new DPoint(this.Size.X - dx, this.Size.Y - dy, this.Size.Z);
						break;

					case 2:
						// Grip 2 is Point2, at (0, Size.Y): only the origin's X moves, so the
						// width loses dx and the height gains dy.
						if (CADConst.respectImageentRatio && ((dx > 0.0) || (dy < 0.0)))
						{
							dx = Math.Abs(dx);
							dy = Math.Abs(dy) * -1.0;
						}
						this.Point += new DPoint(dx, 0.0, 0.0);
						this.Size = new DPoint(this.Size.X - dx, this.Size.Y + dy, this.Size.Z);
						break;

					case 3:
						// Grip 3 is Point1, at (Size.X, 0): only the origin's Y moves, so the
						// width gains dx and the height loses dy.
						if (CADConst.respectImageentRatio && ((dx < 0.0) || (dy > 0.0)))
						{
							dx = Math.Abs(dx) * -1.0;
							dy = Math.Abs(dy);
						}
						this.Point += new DPoint(0.0, dy, 0.0);
						this.Size = new DPoint(this.Size.X + dx, this.Size.Y - dy, this.Size.Z);
						break;
				}
				// Passes the changed entity to converter.Loads, then sets api back to -1, so the
				// next drag needs a fresh grip index.
				converter.Loads(this);
				this.api = -1;
			}
			return true;
		}
		public override bool ChangeEntity(double dx, double dy, double dz, CADConverter conv)
		{
			this.Point = new DPoint(this.Point.X + dx, this.Point.Y + dy, this.Point.Z + dz);
			return true;
		}

		/// <summary>
		/// Draws an XOR rectangle between the screen positions of Point and Point1, shifted by the
		/// drag offset.
		/// </summary>
		public override void DrawEntityTrace(int dx, int dy, CADImage img, Control control)
		{
			Point pt = img.GDIPainter.GetPoint(this.Point);
			Point pt2 = img.GDIPainter.GetPoint(this.Point1);
			PenXorDrawing.DrawXORRectangle(pt.X + dx, pt.Y + dy, pt2.X + dx, pt2.Y + dy, false, true, control, false);
		}

		public bool Transparency
		{
			get
			{
				return this.transparency;
			}
			set
			{
				this.transparency = value;
			}
		}

		public Color TransparentColor
		{
			get
			{
				return this.transparentColor;
			}
			set
			{
				this.transparentColor = value;
			}
		}

		internal override void AddMarkers(CADCollection<Marker> markers)
		{
			// No markers when CADImage.hft() is true or there is no list to fill.
			if (CADImage.hft())
			{
				return;
			}
			if (markers == null)
			{
				return;
			}
            DRect rect;
			if (!CADConst.ccv(Point, Point3))
			{
				rect = new DRect(Point.X, Point.Y, Point1.X, Point1.Y);
			}
			else
			{
				rect = new DRect(Point3.X, Point3.Y, Point.X, Point.Y);
			}
			// Four corner markers, indexed to match the grip numbers LoadFromPoints switches on.
			markers.Add(new Marker(this, 10, 0, new DPoint(rect.left, rect.top, rect.ZMin)));
			markers.Add(new Marker(this, 10, 1, new DPoint(rect.left + rect.Width, rect.top - rect.Height, rect.ZMin)));
			markers.Add(new Marker(this, 10, 2, new DPoint(rect.left + rect.Width, rect.top, 0.0)));
			markers.Add(new Marker(this, 10, 3, new DPoint(rect.left, rect.top - rect.Height, 0.0)));
		}

		public override void Loaded(CADConverter AConverter)
		{
			// Drops the cached bitmap before the picture is picked up below.
			if (this.cachedBitmap != null)
			{
				cachedBitmap.Dispose();
				this.cachedBitmap = null;
			}
			// The readers give an image its definition before the picture loads: it is taken now.
			if ((this.image == null) && (this.imageDef != null))
			{
				this.SetImageDef(this.imageDef);
			}
			base.Loaded(AConverter);
		}

		internal void ResetPicture()
		{
		}

		public void SetImage(Image image)
		{
			// A shared reference is only dropped, not disposed, before the clone of the argument
			// is stored.
			if (!this.OwnsImage())
			{
				this.image = null;
			}
			this.image = (Image) image.Clone();
			this.ResetPicture();
		}

		public override void AssignEntity(CADEntity source)
		{
			base.AssignEntity(source);
            if (source is CADImageEnt)
            {
                CADImageEnt ent = source as CADImageEnt;
                if (this.cachedBitmap != null)
                {
                    cachedBitmap.Dispose();
                    this.cachedBitmap = null;
                }
                this.imageDef = ent.ImageDef;
                this.BaseOffset = ent.BaseOffset;
                this.FlagsEx = ent.FlagsEx;
                this.transparency = ent.transparency;
                this.transparentColor = ent.transparentColor;
                // An owned picture is cloned and the definition cleared, so the copy owns its own
                // image; otherwise the ImageDef setter clones the definition's picture.
                if (ent.OwnsImage())
                {
                    this.imageDef = null;
                    this.image = (Image) ent.Picture.Clone();
                }
                else
                {
                    this.ImageDef = ent.imageDef;
                }
            }
        }

		public override void ApplyBox()
		{
			base.ApplyBox();
			// Adds all four corners to pointsBox after the base box is applied.
			CADConst.ccv(ref this.pointsBox, this.Point);
			CADConst.ccv(ref this.pointsBox, this.Point1);
			CADConst.ccv(ref this.pointsBox, this.Point2);
			CADConst.ccv(ref this.pointsBox, this.Point3);
		}

		public override bool GetBoxPoints(FPointProc func, bool full)
		{
			// The full flag is not passed on; the base is always called with false.
			return base.GetBoxPoints(func, false);
		}

		public override void Dispose()
		{
			// Disposes only an owned picture and leaves a definition's bitmap to the definition.
			if (this.OwnsImage())
			{
				CADConst.DisposeObject(image);
			}
			this.image = null;
			this.imageDef = null;
			base.Dispose();
		}
	}
}
