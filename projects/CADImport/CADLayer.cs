using System;
using CADImport.FaceModule;

namespace CADImport
{
	/// <summary>
	/// Layer table entry. Entities that refer to a layer take their ByLayer colour, line type and
	/// line weight from it, and are not drawn while the layer is hidden (Visible false), frozen,
	/// or frozen in the current viewport.
	/// </summary>
	[Serializable]
	public class CADLayer : CADPenTableItem
	{
		internal bool visible;
		internal bool frozen;
		internal bool frozenByViewPort;
		internal bool plotting;
		internal bool used;
		internal double lineWeight;
		internal CADLineType lineType;

		/// <summary>
		/// A new layer is visible, thawed and plotted, with no line type of its own. Its colour
		/// (CADPenEntity.Color) starts as the header default, ByLayer, which the DXF export
		/// writes as colour 7.
		/// </summary>
		public CADLayer()
		{
			this.visible = true;
			this.plotting = true;
		}

		/// <summary>
		/// Layer on (true) or off (false). The entities of a layer that is off are not drawn.
		/// </summary>
		public override bool Visible
		{
			get { return this.visible; }
			set { this.visible = value; }
		}

		/// <summary>
		/// Frozen layers are not drawn in any viewport.
		/// </summary>
		public bool Frozen
		{
			get { return this.frozen; }
			set { this.frozen = value; }
		}

		/// <summary>
		/// Set while the current viewport freezes this layer (CADViewPort sets and clears it).
		/// </summary>
		public bool IsFrozenByViewPort
		{
			get { return this.frozenByViewPort; }
			set { this.frozenByViewPort = value; }
		}

		/// <summary>
		/// False when the layer is left out of plotting.
		/// </summary>
		public bool IsPlotting
		{
			get { return this.plotting; }
			set { this.plotting = value; }
		}

		/// <summary>
		/// True when the layer was marked as used, or when an entity of a block of the drawing
		/// (layout blocks included) refers to it.
		/// </summary>
		public bool Used
		{
			get
			{
				// converter is the drawing the layer was loaded into.
				if (!this.used && this.converter != null)
				{
					this.used = this.IsReferenced(this.converter);
				}
				return this.used;
			}
			set { this.used = value; }
		}

		public override double LineWeight
		{
			get { return this.lineWeight; }
			set { this.lineWeight = value; }
		}

		public override CADLineType LineType
		{
			get { return this.lineType; }
			set { this.lineType = value; }
		}

		/// <summary>
		/// Pattern of the layer's line type, or null when the layer has none.
		/// </summary>
		public SGLines Lines
		{
			get
			{
				if (this.lineType == null)
				{
					return null;
				}
				return this.lineType.Lines;
			}
		}

		public override void SetLType(CADEntity Value)
		{
			this.lineType = Value as CADLineType;
		}

		public override void Loaded(CADConverter AConverter)
		{
			base.Loaded(AConverter);
			// Bit 1 of the table flags marks a layer that was frozen in the file.
			if ((this.Flags & 1) != 0)
			{
				this.frozen = true;
			}
		}

		public override void AssignEntity(CADEntity source)
		{
			base.AssignEntity(source);
			if (source is CADLayer)
			{
				CADLayer aLayer = source as CADLayer;
				this.visible = aLayer.visible;
				this.frozen = aLayer.frozen;
				this.frozenByViewPort = aLayer.frozenByViewPort;
				this.plotting = aLayer.plotting;
				this.used = aLayer.used;
				this.lineWeight = aLayer.lineWeight;
				this.lineType = aLayer.lineType;
			}
		}

		public override void Dispose()
		{
			this.lineType = null;
			base.Dispose();
		}

		private bool IsReferenced(CADConverter AConverter)
		{
			// The blocks section holds every block, the layouts' paper-space blocks included.
			CADGroup blocks = AConverter.GetSection(ConvSection.Blocks);
			if (blocks != null)
			{
				for (int i = 0; i < blocks.Count; i++)
				{
					if (blocks.Entities[i] != null && this.IsReferenced(blocks.Entities[i].Entities))
					{
						return true;
					}
				}
			}
			return false;
		}

		private bool IsReferenced(CADEntityCollection entities)
		{
			if (entities == null)
			{
				return false;
			}
			for (int i = 0; i < entities.Count; i++)
			{
				if (entities[i] != null && entities[i].Layer == this)
				{
					return true;
				}
			}
			return false;
		}
	}
}
