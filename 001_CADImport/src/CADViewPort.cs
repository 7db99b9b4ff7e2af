namespace CADImport
{
  using System;
  using System.Windows.Forms;

  using CADImport.FaceModule;

  /// <summary>
  /// ClipRect class.
  /// <para><b>2D</b></para>
  /// </summary>
  [Serializable]
  public class CADViewPort : CADPenEntity
  {
    /// <summary>Back clipping plane distance.</summary>
    private float backOfset;
    /// <summary>World bounds.</summary>
    internal DRect boundsRect = DRect.BadRect;
    /// <summary>External clipping boundary maybe none or an entity.</summary>
    private CADEntity clippingBoundary;
    /// <summary>View Clipping Boundary entity handle.</summary>
    private UInt64 clippingBoundaryHandle;
    /// <summary>Flags.</summary>
    private int frozenLayersFlags;
    /// <summary>Front clipping plane distance.</summary>
    private float offset;
    /// <summary>Frozen layers.</summary>
    private CADCollection<UInt64> frozenLayers;
    /// <summary>Matrix for 3D -> 2D.</summary>
    private CADMatrix matrix;
    /// <summary>MS center.</summary>
    private DPoint centerDCS;
    /// <summary>MS height.</summary>
    private double heightDCS;
    /// <summary>Array index.</summary>
    internal int ordinalIndex = -1;
    /// <summary>Owner block.</summary>
    internal CADBlock ownerBlock;
    /// <summary>PSpace center.</summary>
    private DPoint centerPCS;
    /// <summary>PSpace height.</summary>
    private double heightPCS;
    /// <summary>PSpace width.</summary>
    private double widthPCS;
    /// <summary>Dpi rect.</summary>
    private DRect rectDPI;
    /// <summary>Window 2D unit scale.</summary>
    private DPoint dpiScale;
    /// <summary>Viewport status.</summary>
    internal int statusValue = 1;
    /// <summary>This ident.</summary>
    internal int thisHandleId = 1;
    /// <summary>Target.</summary>
    private DPoint target;
    /// <summary>Direction.</summary>
    private DPoint direction;
    /// <summary>Twist angle.</summary>
    private float twist;
    /// <summary>visible boundary.</summary>
    private bool visibleboundary = true;

    /// <summary>For internal use.</summary>
    internal string sourceTag = "BradeDor";

    /// <summary>
    ///   Dispose that instance
    /// </summary>
    public override void Dispose()
    {
      clippingBoundary = null;

      CADConst.DisposeObject(frozenLayers);
      frozenLayers = null;

      matrix = null;
      ownerBlock = null;
      sourceTag = null;
      base.Dispose();
    }

    /// <summary>
    ///   Get the type of this CAD entity.
    /// </summary>
    public override EntityType EntType
    {
      get
      {
        return(EntityType.Viewport);
      }
    }

    /// <summary>
    ///   Assigns frozen layers.
    /// </summary>
    public CADCollection<UInt64> FrozenLayers
    {
      get 
      {
        return(frozenLayers);
      }
      set
      {
        frozenLayers = value;
      }
    }

    /// <summary>
    ///   Assigns clipping boundary handle.
    /// </summary>
    internal UInt64 ClippingBoundaryHandle
    {
      get
      {
        return(clippingBoundaryHandle);
      }
      set
      {
        clippingBoundaryHandle = value;
      }
    }

    /// <summary>
    ///   Back clip plane distance.
    /// </summary>
    internal float BackClipPlane
    {
      get
      {
        return(backOfset);
      }
      set
      {
        backOfset = value;
      }
    }

    /// <summary>
    ///   Front clip plane distance.
    /// </summary>
    internal float FrontClipPlane
    {
      get
      {
        return(offset);
      }
      set
      {
        offset = value;
      }
    }
  
    /// <summary>
    ///   Assigns the options flags.
    /// </summary>
    internal int Flags
    {
      get
      {
        return(frozenLayersFlags);
      }
      set
      {
        frozenLayersFlags = value;
      }
    }

    /// <summary>
    ///   Assigns model center.
    /// </summary>
    public DPoint MSpaceCenter
    {
      get
      {
        return(centerDCS);
      }
      set
      {
        centerDCS = value;
      }
    }

    /// <summary>
    ///   Assigns model window height.
    /// </summary>
    public double MSpaceHeight
    {
      get
      {
        return(heightDCS);
      }
      set
      {
        heightDCS = value;
      }
    }

    /// <summary>
    ///   Assigns paper center.
    /// </summary>
    public DPoint PSpaceCenter
    {
      get
      {
        return(centerPCS);
      }
      set
      {
        centerPCS = value;
      }
    }

    /// <summary>
    ///   Assigns paper height.
    /// </summary>
    public double PSpaceHeight
    {
      get
      {
        return(heightPCS);
      }
      set
      {
        heightPCS = value;
      }
    }

    /// <summary>
    ///   Paper width.
    /// </summary>
    public double PSpaceWidth
    {
      get
      {
        return(widthPCS);
      }
      set
      {
        widthPCS = value;
      }
    }
 
    /// <summary>
    ///   Z index.
    /// </summary>
    internal int OrdIndex
    {
      get
      {
        return(ordinalIndex);
      }
      set
      {
        ordinalIndex = value;
      }    
    }

    /// <summary>
    ///   Dpi Rect.
    /// </summary>
    internal DRect Rect
    {
      get
      {
        return(rectDPI);
      }
    }

    /// <summary>
    ///   Status.
    /// </summary>
    internal int StatusField
    {
      get
      {
        return(statusValue);
      }
    }

    /// <summary>
    ///   Id.
    /// </summary>
    internal int ThisID
    {
      get
      {
        return(thisHandleId);
      }
    }

    /// <summary>
    ///   Assigns target direction.
    /// </summary>
    public DPoint ViewDirection
    {
      get
      {
        return(direction);
      }
      set
      {
        direction = value;
      }
    }

    /// <summary>
    ///   Assigns target point.
    /// </summary>
    public DPoint ViewTarget
    {
      get
      {
        return(target);
      }
      set
      {
        target = value;
      }
    }

    /// <summary>
    ///   Twist angle.
    /// </summary>
    public float ViewTwistAngle
    {
      get
      {
        return(twist);
      }
      set
      {
        twist = value;
      }
    }

    /// <summary>
    ///   Visible clip boundary for this viewPort.
    /// </summary>
    public bool VisibleBoundary
    {
      get
      {
        return(visibleboundary);
      }
      set
      {
        visibleboundary = value;
      }
    }

    /// <summary>
    ///   Box for this instance.
    /// </summary>
    public override DRect Box
    {
      get 
      {
        DRect result = DRect.BadRect;
        // Bounds are reported only when the model is drawn through this viewport or statusValue is
        // 0; otherwise BadRect is returned.
        if ( GetDrawModel() || (statusValue == 0))
          result = boundsRect;
        return(result);
      }
    }

    /// <summary>
    ///   Check if need draws the model in this viewPort.
    /// </summary>
    /// <returns></returns>
    public bool GetDrawModel()
    {
      // A set bit 17 (0x20000) in Flags suppresses model drawing.
      bool result = (frozenLayersFlags & 0x00020000) >> 17 == 0;
      if (ownerBlock != null)
        result = result && ordinalIndex > 0;
      else
        result = result && statusValue > 0 && (thisHandleId != 1 || ordinalIndex > 0);
      return (result);
    }

    /// <summary>
    ///	Constructs a new CADViewPort instance.
    /// </summary>
    public CADViewPort()
    {
      frozenLayers = new CADCollection<UInt64>();
      ordinalIndex = -1;
      statusValue = 1;
      thisHandleId = 1;
      visibleboundary = true;
      direction = new DPoint(0.0, 0.0, 1.0);
      boundsRect = DRect.BadRect;
      sourceTag = "BradeDor";
    }

    /// <summary>
    ///	Returns clipping boundary.
    /// </summary>
    public CADEntity GetBoundary(CADConverter AConverter)
    {
      int i;
      // An explicitly set boundary takes precedence. Handle 0 means none, and null is returned.
      CADEntity result = this.clippingBoundary;
      if (this.clippingBoundary != null)
        return(result);
      if (this.clippingBoundaryHandle == 0)
        return(result);
      // The lookup by handle is a linear scan, and the result is not stored, so each call rescans.
      int count = AConverter.GetCounts(CADImport.FaceModule.ConvSection.Entities);
      if (this.ownerBlock == null)
      {
        for (i = 0; i < count; i++)
        {
          result = AConverter.Entities[i];
          if (result.Handle == this.clippingBoundaryHandle)
            return(result);
        }
      }
      else
      {
        for (i = 0; i < this.ownerBlock.Count; i++)
        {
          result = this.ownerBlock.Entities[i];
          if (result.Handle == this.clippingBoundaryHandle)
            return(result);
        }
      }
      return(null);
    }

    /// <summary>
    ///	Add the delta to the center point.
    /// </summary>
    internal void ShiftMSpaceCenter(DPoint point)
    {
      centerDCS.X = centerDCS.X + point.X;
      centerDCS.Y = centerDCS.Y + point.Y;
    }

    /// <summary>
    ///	Sets a given clipping boundary.
    /// </summary>
    public void SetBoundary(CADEntity ABoundary)
    {
      this.clippingBoundary = ABoundary;
    }

    /// <summary>
    ///	Overridden. Does the entity loaded by calculating matrix.
    /// </summary>
    public override void Loaded(CADConverter AConverter)
    {
      DPoint v1, v2;
      v1 = new DPoint(); v2 = new DPoint();
      converter = AConverter;
      // This builds the paper rectangle from center and size. For example, center (10, 5), width 4
      // and height 2 give left 8, right 12, top 6 and bottom 4.
      rectDPI.left = centerPCS.X - 0.5 * widthPCS;
      rectDPI.top = centerPCS.Y + 0.5 * heightPCS;
      rectDPI.right = centerPCS.X + 0.5 * widthPCS;
      rectDPI.bottom = centerPCS.Y - 0.5 * heightPCS;
      rectDPI.z1 = 0.0; rectDPI.z2 = 0.0;
      boundsRect = rectDPI;
      // The uniform scale is paper height divided by model height; paper 2 and model 100 give
      // 0.02. Zero paper height becomes 1 and zero model height copies the paper height, so there
      // is no division by zero.
      dpiScale.X = heightPCS; dpiScale.Y = heightDCS;
      if (dpiScale.X == 0.0)
        dpiScale.X = 1.0;
      if (dpiScale.Y == 0.0)
        dpiScale.Y = dpiScale.X;
      dpiScale.X = dpiScale.X / dpiScale.Y;
      dpiScale.Y = dpiScale.X;
      dpiScale.Z = dpiScale.X;
      // An invalid view direction falls back to (0, 0, 1).
      if (!CADConst.Valid(direction))
        direction = new DPoint(0.0, 0.0, 1.0);
      matrix = CADExtrusion.GetViewTwistMatrix(direction, twist);
      v2 = matrix.PtXMat(target);
      // The offset is v1 = paper center - (transformed target + model center) * scale. It is
      // combined with the twist matrix and the scale through StdMat.
      v1.X = centerPCS.X - (v2.X + centerDCS.X) * dpiScale.X;
      v1.Y = centerPCS.Y - (v2.Y + centerDCS.Y) * dpiScale.Y;
      v1.Z = centerPCS.Z - v2.Z * dpiScale.Z;
      matrix = CADMatrix.MatXMat(matrix, CADMatrix.StdMat(dpiScale, v1));
      base.Loaded(AConverter);
    }

    /// <summary>
    ///	Make a frozen layers.
    /// </summary>
    private void DoFrozenLayers(CADConverter AConverter)
    {
      if ((frozenLayers == null) ||(frozenLayers.Count == 0))
        return;
      int count = AConverter.GetCounts(CADImport.FaceModule.ConvSection.Layers);
      for (int i = 0; i < count; i++)
      {
        // IndexOf is a linear search, so the cost grows with layers times frozen handles.
        if (frozenLayers.IndexOf(AConverter.Layers[i].Handle) != -1)
          (AConverter.Layers[i] as CADLayer).IsFrozenByViewPort = true;
      }
    }

    /// <summary>
    ///	UnFrozen layers.
    /// </summary>
    private void UnFrozenLayers(CADConverter AConverter)
    {
      if ((frozenLayers == null) ||(frozenLayers.Count == 0))
        return;
      int count = AConverter.GetCounts(CADImport.FaceModule.ConvSection.Layers);
      for (int i = 0; i < count; i++)
      {
        // This clears the flag for every listed layer, including a layer that another viewport
        // also lists.
        if (frozenLayers.IndexOf(AConverter.Layers[i].Handle) != -1)
          (AConverter.Layers[i] as CADLayer).IsFrozenByViewPort = false;
      }
    }

    /// <summary>
    ///	Overridden. Draws the model space through this viewport.
    /// </summary>
    internal override void DrawViewportContents(CADConverter AConverter, CADEntityProc Proc, CADEntityProc PostProc)
    {
      // Nothing is drawn while loading or while iterating inside an insert.
      if (AConverter.isLoading || AConverter.Params.insert != null)
        return;
      if (GetDrawModel())
      {
        base.LocalIterate(AConverter, Proc, PostProc);
        // The clip bounds are the paper rectangle mapped by the current matrix, then normalised
        // because the mapping can swap corners.
        AConverter.viewPortCut = true;
        AConverter.boundsRect = boundsRect;
        CADMatrix matrix = AConverter.Params.matrix;
        AConverter.boundsRect.TopLeft = matrix.PtXMat(boundsRect.TopLeft);
        AConverter.boundsRect.BottomRight = matrix.PtXMat(boundsRect.BottomRight);
        AConverter.boundsRect.Norm();

        // Layers listed for this viewport are flagged frozen only for the duration of the model
        // pass.
        DoFrozenLayers(AConverter);

        try
        {
          // This copy of the iteration state is taken before the matrix, insert and scales are
          // overwritten for the model pass.
          CADIterate OldIter = (CADIterate)(AConverter.Params.Clone());
          // The operand order matters: this viewport's matrix is composed with the current one
          // before the model iterates.
          AConverter.Params.matrix = CADMatrix.MatXMat(this.matrix, AConverter.Params.matrix);
          AConverter.Params.additional = Convert.ToInt32(CADConst.Valid(AConverter.Params.matrix));
          AConverter.Params.insert = null;
          AConverter.Params.xScale = 0;
          AConverter.Params.yScale = 0;
          AConverter.ModelLayout.Iterate(AConverter, Proc, PostProc);
          CADConst.Valid(AConverter, OldIter);

          PostProc(this);
        }
        catch(Exception)
        {
        }
        finally
        {
          // This runs even when the model pass throws, so later drawing does not inherit the clip
          // bounds or the frozen flags.
          AConverter.boundsRect = DRect.BadRect;
          AConverter.viewPortCut = false;
          UnFrozenLayers(AConverter);
        }
      }
      else if (statusValue == 0)
      {
        // With status 0, only the viewport's own geometry is drawn, not the model.
        base.LocalIterate(AConverter, Proc, PostProc);
        PostProc(this);
      }
    }

    /// <summary>
    ///	Overridden. Assigns from needed entity second instance properties.
    /// </summary>
    public override void AssignEntity(CADEntity source)
    {
      base.AssignEntity(source);
      if (source is CADViewPort)
      {
        CADViewPort vp = source as CADViewPort;
        BackClipPlane = vp.BackClipPlane;
        clippingBoundary = vp.clippingBoundary;
        ClippingBoundaryHandle = vp.ClippingBoundaryHandle;
        frozenLayersFlags = vp.frozenLayersFlags;
        offset = vp.offset;

        // Copying elements keeps this viewport's own list, while matrix, clippingBoundary and
        // ownerBlock become shared references.
        frozenLayers.Clear();
        for (int i = 0; i < vp.frozenLayers.Count; i++)
          frozenLayers.Add(vp.frozenLayers[i]);

        matrix = vp.matrix;
        MSpaceCenter = vp.MSpaceCenter;
        MSpaceHeight = vp.MSpaceHeight;
        OrdIndex = vp.OrdIndex;
        ownerBlock = vp.ownerBlock;
        PSpaceCenter = vp.PSpaceCenter;
        PSpaceHeight = vp.PSpaceHeight;
        PSpaceWidth = vp.PSpaceWidth;
        thisHandleId = vp.ThisID;
        ViewDirection = vp.ViewDirection;
        ViewTarget = vp.ViewTarget;
        ViewTwistAngle = vp.ViewTwistAngle;
        VisibleBoundary = vp.VisibleBoundary;
      }
   }
  }
}
