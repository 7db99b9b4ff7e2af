/*
 * Holds the display options for drawing a CAD image and lets one settings object follow another.
 * While the parent link is set, every drawing-value getter returns the parent's value;
 * UseDoubleBuffering is the exception. Any setter that changes its local field drops that link, so
 * from then on every property answers from the object's own fields. A setter that changes a value
 * also raises the modified flag, which a repaint can read and clear through SettingsModifided.
 * Assign copies values through the public properties, and the copy constructor, Clone, SaveParams
 * and RestoreParams all rely on it, with the last two working as a last-in, first-out stack of
 * snapshots.
 */
using System;
using System.Collections.Generic;
using System.Drawing; // Color
namespace CADImport
{
    /// <summary>
    /// The CAD Presenter Settings class
    /// </summary>
    public class CADPresenterSettings : ICloneable, IAssign<CADPresenterSettings>, IDisposable
    {
    	/// <summary>
    	/// 
    	/// </summary>
		protected bool SettingsModifiedFlag = true;
    	/// <summary>
    	/// 
    	/// </summary>
    	protected int DefaultColorValue;
    	/// <summary>
    	/// 
    	/// </summary>
    	protected int BackgroundColorValue;
    	/// <summary>
    	/// 
    	/// </summary>
    	protected bool IsDraw3DAxesValue;
    	/// <summary>
    	/// 
    	/// </summary>
    	protected bool TextVisibleValue = true;
    	/// <summary>
    	/// 
    	/// </summary>
    	protected TTFSmoothing TtfSmoothingValue;
    	/// <summary>
    	/// 
    	/// </summary>
    	protected System.Drawing.Text.TextRenderingHint TtfSmoothingStyleValue = System.Drawing.Text.TextRenderingHint.AntiAlias;
    	/// <summary>
    	/// 
    	/// </summary>
    	protected bool DimensionsVisibleValue = true;
    	/// <summary>
    	/// 
    	/// </summary>
    	protected bool IsShowBackgroundValue = true;
    	/// <summary>
    	/// 
    	/// </summary>
    	protected bool IsShowLineWeightValue = true;
    	/// <summary>
    	/// 
    	/// </summary>
    	protected double LineWeightScaleValue = 1;
    	/// <summary>
    	/// 
    	/// </summary>
    	protected double BorderSizeValue = 0.125;
    	/// <summary>
    	/// 
    	/// </summary>
    	protected float NullWidthValue;
    	/// <summary>
    	/// 
    	/// </summary>
    	protected CADBorderType BorderTypeValue;
    	/// <summary>
    	/// 
    	/// </summary>
    	protected CADDrawMode DrawModeValue;
    	/// <summary>
    	/// 
    	/// </summary>
    	private System.Collections.Generic.List<CADPresenterSettings> SettingsStack = new List<CADPresenterSettings>();
        /// <summary>
        /// 
        /// </summary>
        protected bool UseDoubleBufferingValue = true;
    	/// <summary>
    	/// 
    	/// </summary>
		protected float DefaultAngleValue = 0;

    	/// <summary>Marks the settings as modified</summary>
		protected void MarkModified()
		{
			// The flag starts true, so a new object counts as modified before any setter runs; it
			// is cleared through the SettingsModifided setter.
			SettingsModifiedFlag = true;
		}
        /// <summary>
        /// Use DoubleBuffering or not
        /// </summary>
		internal bool UseDoubleBuffering
		{
			get
			{
				// This value comes from the local field even while a parent is linked, unlike the
				// drawing values below.
				return UseDoubleBufferingValue;
			}
			set
			{
				// Checking first means that assigning the current value does not mark the object
				// modified; unlike the other setters, this one never drops the parent link.
				if (UseDoubleBufferingValue != value)
				{
					UseDoubleBufferingValue = value;
					MarkModified();
				}
			}
		}
        /// <summary>
        /// 
        /// </summary>
		private CADPresenterSettings storage;
        /// <summary>
        /// Sets/Gets the link to the parent storage. Sets: Initializes the override values with the passed otherStorage
        /// </summary>
		internal CADPresenterSettings Parent
		{
			get
			{
				return storage;
			}
			set
			{
				// Only the first link copies values: when a parent is assigned and none was set,
				// Assign fills the local fields with the parent's current values, so they remain
				// if a later setter drops the link. Replacing one parent with another, or setting
				// null, copies nothing.
				if ((storage == null) && (value != null))
				{ // First call
					// Assign works through the setters, and a setter that finds a different value
					// sets storage to null; the link is still unset here and is set on the next
					// line, so the new parent is kept.
					this.Assign(value);
				}
				// Setting null detaches the object, and the getters then return the local fields,
				// which hold the last values copied or set.
				storage = value;
			}
		}
        /// <summary>
        /// Gets/Sets - Settings have been modified before repainting. 
        /// </summary>
		internal bool SettingsModifided
		{
			get
			{
				return SettingsModifiedFlag;
			}
			set
			{
				SettingsModifiedFlag = value;
			}
		}
        /// <summary>
        /// 
        /// </summary>
		public float DefaultAngle
		{
			get
			{
				// Reads go up the chain: if the parent is itself linked to another parent, the
				// value comes from the top of that chain.
				return (storage == null) ? DefaultAngleValue : storage.DefaultAngle;
			}
			set
			{
				// The comparison is against the local field, not the value the getter returns, so
				// while a parent is linked, assigning a value equal to the local field keeps the
				// link and the getter still reports the parent's value.
				if (DefaultAngleValue != value)
				{
					MarkModified();
					DefaultAngleValue = value;
					// Dropping the link makes this property and every other drawing value answer
					// from the local fields from now on.
					storage = null;
				}
			}
		}
        /// <summary>
        /// 
        /// </summary>
		public int BackgroundColor
		{
			get
			{
				return (storage == null) ? BackgroundColorValue : storage.BackgroundColor;
			}
			set
			{
				if (BackgroundColorValue != value)
				{
					BackgroundColorValue = value;
					// The pattern is the same as in DefaultAngle: store, unlink, then mark
					// modified. The order inside the block does not change the outcome.
					storage = null;
					MarkModified();
				}
			}
		}
        /// <summary>
        /// 
        /// </summary>
		public int DefaultColor
		{
			get
			{
				return (storage == null) ? DefaultColorValue : storage.DefaultColor;
			}
			set
			{
				if (DefaultColorValue != value)
				{
					DefaultColorValue = value;
					storage = null;
					MarkModified();
				}
			}
		}
        /// <summary>
        /// 
        /// </summary>
		public double BorderSize
		{
			get
			{
				return (storage == null) ? BorderSizeValue : storage.BorderSize;
			}
			set
			{
				if (BorderSizeValue != value)
				{
					BorderSizeValue = value;
					storage = null;
					MarkModified();
				}
			}
		}
        /// <summary>
        /// 
        /// </summary>
		public CADBorderType BorderType
		{
			get
			{
				return (storage == null) ? BorderTypeValue : storage.BorderType;
			}
			set
			{
				if (BorderTypeValue != value)
				{
					BorderTypeValue = value;
					storage = null;
					MarkModified();
				}
			}
		}
        /// <summary>
        /// Gets/Sets the visibility of dimensions
        /// </summary>
		public bool DimensionsVisible
		{
			get
			{
				return (storage == null) ? DimensionsVisibleValue : storage.DimensionsVisible;
			}
			set
			{
				if (DimensionsVisibleValue != value)
				{
					DimensionsVisibleValue = value;
					storage = null;
					MarkModified();
				}
			}
		}
        /// <summary>
        /// Gets/Sets the Drawing mode
        /// </summary>
		public CADDrawMode DrawMode
		{
			get
			{
				return (storage == null) ? DrawModeValue : storage.DrawMode;
			}
			set
			{
				if (DrawModeValue != value)
				{
					DrawModeValue = value;
					storage = null;
					MarkModified();
				}
			}
		}
        /// <summary>
        /// Gets/Sets the drawing of 3D axes
        /// </summary>
		public bool IsDraw3DAxes
		{
			get
			{
				return (storage == null) ? IsDraw3DAxesValue : storage.IsDraw3DAxes;
			}
			set
			{
				if (IsDraw3DAxesValue != value)
				{
					IsDraw3DAxesValue = value;
					storage = null;
					MarkModified();
				}
			}
		}
        /// <summary>
        /// 
        /// </summary>
		public bool IsShowBackground
		{
			get
			{
				return (storage == null) ? IsShowBackgroundValue : storage.IsShowBackground;
			}
			set
			{
				if (IsShowBackgroundValue != value)
				{
					IsShowBackgroundValue = value;
					storage = null;
					MarkModified();
				}
			}
		}
        /// <summary>
        /// Gets/Sets the scaling of the lines depended of zoom
        /// </summary>
		public bool IsShowLineWeight
		{
			get
			{
				return (storage == null) ? IsShowLineWeightValue : storage.IsShowLineWeight;
			}
			set
			{
				if (IsShowLineWeightValue != value)
				{
					IsShowLineWeightValue = value;
					storage = null;
					MarkModified();
				}
			}
		}
        /// <summary>
        /// Gets/Sets LineWeight flag @see IsShowLineWeight .
        /// </summary>
		[Obsolete("use IsShowLineWeight")]
		public bool LineScaled
		{
			get
			{
				return IsShowLineWeight;
			}
			set
			{
				// The obsolete name forwards both reads and writes to IsShowLineWeight, so the two
				// always agree and share its parent lookup.
				IsShowLineWeight = value;
			}
		}
        /// <summary>
        /// 
        /// </summary>
		public float NullWidth
		{
			get
			{
				return (storage == null) ? NullWidthValue : storage.NullWidth;
			}
			set
			{
				if (NullWidthValue != value)
				{
					NullWidthValue = value;
					storage = null;
					MarkModified();
				}
			}
		}
        /// <summary>
        /// 
        /// </summary>
		public double LineWeightScale
		{
			get
			{
				return (storage == null) ? LineWeightScaleValue : storage.LineWeightScale;
			}
			set
			{
				if (LineWeightScaleValue != value)
				{
					LineWeightScaleValue = value;
					storage = null;
					MarkModified();
				}
			}
		}
        /// <summary>
        /// Gets/Sets the visibility of text
        /// </summary>
		public bool TextVisible
		{
			get
			{
				return (storage == null) ? TextVisibleValue : storage.TextVisible;
			}
			set
			{
				if (TextVisibleValue != value)
				{
					TextVisibleValue = value;
					storage = null;
					MarkModified();
				}
			}
		}
        /// <summary>
        /// 
        /// </summary>
        public TTFSmoothing TTFSmoothing
        {
            get
            {
                return (storage == null) ? TtfSmoothingValue : storage.TTFSmoothing;
            }
            set
            {
                if (TtfSmoothingValue != value)
                {
                    TtfSmoothingValue = value;
                    storage = null;
                    MarkModified();
                }
            }
        }
        /// <summary>
        /// 
        /// </summary>
        public System.Drawing.Text.TextRenderingHint TTFSmoothingStyle
        {
            get
            {
                return (storage == null) ? TtfSmoothingStyleValue : storage.TTFSmoothingStyle;
            }
            set
            {
                if (TtfSmoothingStyleValue != value)
                {
                    TtfSmoothingStyleValue = value;
                    storage = null;
                    MarkModified();
                }
            }
        }
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public object Clone()
		{
			// The copy constructor builds the copy, so it gets the source's effective values (read
			// through the source's parent) but no parent link and an empty snapshot stack.
			return new CADPresenterSettings(this);
		}
        /// <summary>
        /// 
        /// </summary>
        /// <param name="entity"></param>
        public virtual void Assign(CADPresenterSettings entity)
		{
			// A null source leaves every field unchanged.
			if (entity != null)
			{
				// Each line reads the source's getter, so a linked source supplies its parent's
				// values. Each write goes through this object's setter, so any value that differs
				// marks the object modified and unlinks it from its own parent.
				BackgroundColor = entity.BackgroundColor;
				BorderSize = entity.BorderSize;
				BorderType = entity.BorderType;
				DefaultAngle = entity.DefaultAngle;
				DefaultColor = entity.DefaultColor;
				DimensionsVisible = entity.DimensionsVisible;
				DrawMode = entity.DrawMode;
				IsDraw3DAxes = entity.IsDraw3DAxes;
				IsShowBackground = entity.IsShowBackground;
				IsShowLineWeight = entity.IsShowLineWeight;
				LineWeightScale = entity.LineWeightScale;
				NullWidth = entity.NullWidth;
				TextVisible = entity.TextVisible;
				// DefaultAngle is copied above; TTFSmoothingStyle is copied here with
				// TTFSmoothing.
				this.TTFSmoothing = entity.TTFSmoothing;
				this.TTFSmoothingStyle = entity.TTFSmoothingStyle;
				// The source's getter returns its local field here, because that getter does not
				// consult the parent.
				UseDoubleBuffering = entity.UseDoubleBuffering;
			}
		}
        /// <summary>
        /// 
        /// </summary>
		public void SaveParams()
		{
			// The snapshot is a detached copy of the values seen now, so later changes to this
			// object or to its parent do not alter it.
			SettingsStack.Add(new CADPresenterSettings(this));
		}
        /// <summary>
        /// 
        /// </summary>
		public void RestoreParams()
		{
			// Restoring with nothing saved does nothing.
			if (SettingsStack.Count > 0)
			{
				int idx = SettingsStack.Count - 1;
				// The top snapshot is applied before it is removed. Values that differ from the
				// current local fields unlink the parent and mark the object modified.
				this.Assign(SettingsStack[idx]);
				SettingsStack.RemoveAt(idx);
			}
		}
        /// <summary>
        /// 
        /// </summary>
		public void Dispose()
		{
			storage = null;
			// After this the stack reference is null, so SaveParams and RestoreParams must not be
			// called on a disposed object.
			SettingsStack.Clear();
			SettingsStack = null;
		}
        /// <summary>
        /// 
        /// </summary>
        public CADPresenterSettings()
        {
			// Only the parameterless constructor sets these two colours; the copy constructor
			// takes them from its source through Assign.
			DefaultColorValue = -0x1000000;// black
			BackgroundColorValue =  -0x1;// white
		}
        /// <summary>
        /// 
        /// </summary>
        /// <param name="settings"></param>
        public CADPresenterSettings(CADPresenterSettings settings)
		{
			// With a null source nothing is copied, so the colour fields keep the int default of
			// zero instead of the values the parameterless constructor sets.
			if (settings != null)
			{
				this.Assign(settings);
			}
		}
    }
}
