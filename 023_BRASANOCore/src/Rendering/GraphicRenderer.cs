/*
 * Wraps an IGraphic2D with a pen, fill brush and font that persist between calls: setPen, setBrush
 * and setFont only store state, and each draw method pushes the relevant part of that state into
 * the graphic before drawing its primitive. Because pen, brush and font are only stored, they must
 * be set before the draw calls that depend on them. Arguments arrive as loosely typed objects;
 * structured ones such as fill level, corner radius, path data and image layout are read by
 * property name through PropertyAccessor. Fill level is optional for most shapes and is applied
 * only when it is a complex object whose Enable flag is true.
 */
using System;
using BRASANO.Core.Internals;

namespace BRASANO.Core.Rendering
{
  public sealed class GraphicRenderer
  {
    #region Fields

    /// <summary>
    /// Pen state is written only by SetPenCore; until setPen is called the pen has a null brush and
    /// thickness 0.
    /// </summary>
    private Contracts.IBrush _border = null;
    private int _borderThickness = 0;
    private Contracts.IBrush _fill = null;
    private int _penLineJoin = 0;

    private object _strokeArrow = null;
    private int _strokeCap = 0;

    private readonly IGraphic2D _graphic;
    /// <summary>
    /// Replaced wholesale by setFont; drawText and drawMonospacedText change its Vertical flag and
    /// temporarily its Type.
    /// </summary>
    private Contracts.Font _font = new Contracts.Font( Contracts.Font.DefaultFont.FontFamily );

    #endregion

    public GraphicRenderer( IGraphic2D graphic )
    {
      _graphic = graphic;
    }

    /// <summary>
    /// Arcs and lines are open strokes, so they use the pen with its arrow and cap settings and
    /// never set a brush.
    /// </summary>
    public void drawArc( int pointX, int pointY, int width, int height, int startAngle = 0, int endAngle = 0 )
    {
      _graphic.SetPen( _border, _borderThickness, _strokeArrow, _strokeCap );
      _graphic.DrawArc( pointX, pointY, width, height, startAngle, endAngle );
    }

    public void drawArch( int pointX, int pointY, int width, int height, int insideRadius = 0, int startAngle = 0, int endAngle = 0, object fillLevel = null )
    {
      _graphic.SetPen( _border, _borderThickness );
      _graphic.SetBrush( _fill );

      SetFillLevel( fillLevel );
      _graphic.DrawArch( pointX, pointY, width, height, insideRadius, startAngle, endAngle );
    }

    public void drawDoughnut( int pointX, int pointY, int width, int height, int insideRadius = 0, object fillLevel = null )
    {
      _graphic.SetBrush( _fill );
      _graphic.SetPen( _border, _borderThickness );

      SetFillLevel( fillLevel );
      _graphic.DrawDoughnut( pointX, pointY, width, height, insideRadius );
    }

    public void drawEllipse( int pointX, int pointY, int width, int height, object fillLevel = null )
    {
      _graphic.SetPen( _border, _borderThickness );
      _graphic.SetBrush( _fill );

      SetFillLevel( fillLevel );
      _graphic.DrawEllipse( pointX, pointY, width, height );
    }

    public void drawImage( int pointX, int pointY, int width, int height, object imageValue, bool smooth, object imageLayout, object fillLevel )
    {
      var layoutAccessor = PropertyAccessor.Create( imageLayout );


      // Falls back to mode 1 when ProportionalMode is missing or cannot be converted; mode 0 is
      // passed to GetImage as its boolean flag.
      if ( !Domain.Core.Common.PrimitiveValueConverter.TryConvert( layoutAccessor[ "ProportionalMode" ], out int propMode ) )
        propMode = 1;

      // A ResourceValue, or a non-empty string wrapped as a standard resource, is resolved through
      // the resource provider; anything else is passed on as its ToString text.
      var imageResource = GetResourceValue( imageValue );

      var image = ImageAccessor.GetImage(
          imageResource != null ? Contracts.DependencyProvider.ResourceProviderService.GetResourcePath( imageResource ) : imageValue?.ToString(),
          propMode == 0, width, height, out string path );

      if ( image != null )
      {
        SetFillLevel( fillLevel );

        var imageRect = ImageAccessor.ApplyProportionalMode( image, layoutAccessor, pointX, pointY, width, height );
        _graphic.DrawImageShared( image,
            (int)imageRect.X, (int)imageRect.Y, (int)imageRect.Width, (int)imageRect.Height,
            false, smooth, propMode );
      }
      else
      {
        _graphic.SetFont( Contracts.Font.DefaultFont );
        _graphic.SetPen( Contracts.BRASANOBrush.BlackBrush, 1 );
        var textLayout = DefaultTextLayout;
        _graphic.DrawText( path, pointX, pointY, width, height, textLayout );
      }
    }

    public void drawLine( int startX, int startY, int endX, int endY )
    {
      _graphic.SetPen( _border, _borderThickness, _strokeArrow, _strokeCap );
      _graphic.DrawLine( startX, startY, endX, endY );
    }

    public void drawMarkerPath( double pointX, double pointY, int width, int height, object pathData, int markerType )
    {
      // Returns without drawing when pathData is not an IPath.
      if ( !( pathData is IPath pathWrapper ) )
        return;

      MarkerPathHelper.SetPen( _graphic, _border );
      MarkerPathHelper.SetBrush( _graphic, _fill, Contracts.BRASANOBrush.TransparentBrush, markerType );
      MarkerPathHelper.Draw( _graphic, pathWrapper, (int)pointX, (int)pointY, width, height, markerType );
    }

    public void drawMonospacedText( int pointX, int pointY, int width, int height, object textObj, object textOption )
    {
      var textLayout = Contracts.TextLayout.Create( textOption );
      if ( textLayout == null )
        return;

      // Direction 1 means vertical text; the flag stays set on the shared font after the call.
      _font.Vertical = ( textLayout.Direction == 1 );
      // A LangTextValue switches the font to the provider's font type; saving the type here lets
      // it be restored after drawing so later calls keep the caller's font type.
      int typeBak = _font.Type;
      string text = textObj as string;
      if ( text == null )
      {
        var langTextValue = textObj as Domain.Core.PropertySystem.LangTextValue;
        if ( langTextValue != null )
        {
          _font.SetType( Contracts.DependencyProvider.FontType, _font.Vertical );
          text = langTextValue.Text;
        }
      }

      _graphic.SetFont( _font );
      _graphic.SetPen( _border, 1 );
      _graphic.DrawTextEqualinterval( text, pointX, pointY, width, height, 0, textLayout );
      _font.Type = typeBak;
    }

    public void drawPath( double pointX, double pointY, int width, int height, object pathData,
        object fillRule = null, object fillLevel = null )
    {
      _graphic.SetPen( _border, _borderThickness, _strokeArrow, _strokeCap, _penLineJoin );
      _graphic.SetBrush( _fill );

      PathScriptWrapper pathWrapper = null;

      // A ready PathScriptWrapper is used as is; any other non-null object must expose Data,
      // Commands, Width and Height, with MoveDx and MoveDy defaulting to 0 when null.
      if ( pathData is PathScriptWrapper pathWrapperObj )
        pathWrapper = pathWrapperObj;
      else
      {
        if ( pathData == null )
          return;

        var accessor = PropertyAccessor.Create( pathData );
        var dx = accessor[ "MoveDx" ];
        var dy = accessor[ "MoveDy" ];
        pathWrapper = new PathScriptWrapper( accessor[ "Data" ],
            accessor[ "Commands" ].ToString(),
            dx != null ? (int)dx : 0, dy != null ? (int)dy : 0 );
        pathWrapper.SetViewBox( (int)accessor[ "Width" ], (int)accessor[ "Height" ] );
      }

      // Only an int fill rule is applied; any other value leaves the wrapper's fill rule
      // unchanged.
      if ( fillRule != null && fillRule is int evenOdd )
        pathWrapper.SetFillRule( evenOdd );

      SetFillLevel( fillLevel );
      // The path's own offset is added after truncating the point: pointX 10.7 with MoveDx 5 draws
      // at x 15.
      _graphic.DrawPath( pathWrapper, (int)pointX + pathWrapper.MoveDx, (int)pointY + pathWrapper.MoveDy,
          width, height );
    }

    public void drawPathLine( double pointX, double pointY, int width, int height, object pathData,
        object fillRule = null, object fillLevel = null )
    {
      drawPath( pointX, pointY, width, height, pathData, fillRule, fillLevel );
    }

    public void drawPie( int pointX, int pointY, int width, int height, int startAngle = 0, int endAngle = 0, object fillLevel = null )
    {
      _graphic.SetBrush( _fill );
      _graphic.SetPen( _border, _borderThickness );

      SetFillLevel( fillLevel );
      _graphic.DrawPie( pointX, pointY, width, height, startAngle, endAngle );
    }

    public void drawRect( int pointX, int pointY, int width, int height,
        object cornerRadius = null, object fillLevel = null )
    {
      _graphic.SetPen( _border, _borderThickness );
      _graphic.SetBrush( _fill );
      SetFillLevel( fillLevel );
      // Without a corner radius the rectangle gets zero radii and style 1; with one, all four
      // radii and Style are read and Style is remapped by CornerStyle.
      if ( cornerRadius != null )
      {
        var accessor = PropertyAccessor.Create( cornerRadius );
        _graphic.DrawRectangle( pointX, pointY, width, height,
            (int)accessor[ "TopLeft" ], (int)accessor[ "TopRight" ],
            (int)accessor[ "BottomRight" ], (int)accessor[ "BottomLeft" ],
            CornerStyle( (int)accessor[ "Style" ] ) );
      }
      else
        _graphic.DrawRectangle( pointX, pointY, width, height, 0, 0, 0, 0, 1 );
    }

    public void drawScale( int pointX, int pointY, int width, int height,
        object _scaleAttribute, int startAngle = 0, int endAngle = 0, bool isScaleLabel = false, object labelAttribute = null )
    {
      IScale scale = null;

      if ( _scaleAttribute is IScale scaleObj )
        scale = scaleObj;
      else if ( _scaleAttribute != null )
        scale = new Scale( _scaleAttribute );

      // The transparent brush strokes the scale path without filling it; both brush and pen are
      // set before the null check, so they stay changed even when the call throws.
      _graphic.SetBrush( Contracts.BRASANOBrush.TransparentBrush );
      _graphic.SetPen( _border, _borderThickness );

      if ( scale == null )
        throw new InvalidOperationException( "Scale Attribute is not initialized" );

      // The border thickness is passed in as well as given to the pen.
      IPath scalePath = ScaleHelper.CreateScalePath( width, height, startAngle, endAngle, _borderThickness, scale );


      if ( scalePath != null )
        _graphic.DrawPath( scalePath, pointX, pointY, width, height );

      if ( isScaleLabel )
      {
        var accessor = PropertyAccessor.Create( labelAttribute );

        // Labels use a 1-pixel pen coloured by TextColor, with one font and one text layout shared
        // by every label.
        _graphic.SetPen( ToBrush( accessor?[ "TextColor" ] ), 1 );

        // Create font only once per drawScale call
        var labelFont = ScaleHelper.CreateLabelFont( accessor );
        _graphic.SetFont( labelFont );

        var textLayout = ScaleHelper.CreateLabelTextLayout( accessor );

        // Iterate through label data structures
        foreach ( var labelInfo in ScaleHelper.CreateScaleLabels( width, height, startAngle, endAngle, scale, accessor ) )
        {
          _graphic.DrawText( labelInfo.label, labelInfo.x, labelInfo.y, labelInfo.width, labelInfo.height, textLayout );
        }
      }
    }

    public void drawSymPolygon( int pointX, int pointY, int width, int height,
        object symmetric = null, object fillLevel = null )
    {
      if ( symmetric == null )
        return;

      var aSymmetric = new Symmetric( width, height, symmetric );
      _graphic.SetBrush( _fill );
      _graphic.SetPen( _border, _borderThickness );

      // The fill bounds from the polygon's extents are set only when a fill level was actually
      // enabled.
      bool ok = SetFillLevel( fillLevel );
      if ( ok )
        _graphic.SetFillPositonMinMax( aSymmetric.MinX, aSymmetric.MaxX, aSymmetric.MinY, aSymmetric.MaxY );

      // The size shrinks by one pixel, and the last argument is true only when the inner radius is
      // 0.
      _graphic.DrawConvexPolygon( pointX, pointY, width - 1, height - 1,
          aSymmetric.Positions, aSymmetric.PosCounter, aSymmetric.InnerRadius == 0 );
    }
    public void drawText( int pointX, int pointY, int width, int height, object textObj, object textOption )
    {
      var textLayout = Contracts.TextLayout.Create( textOption );
      if ( textLayout == null )
        return;

      _font.Vertical = ( textLayout.Direction == 1 );
      string text = textObj as string;

      int typeBak = _font.Type;


      if ( text == null )
      {
        var langTextValue = textObj as Domain.Core.PropertySystem.LangTextValue;
        if ( langTextValue != null )
        {
          _font.SetType( Contracts.DependencyProvider.FontType, _font.Vertical );
          text = langTextValue.Text;
        }
      }

      // Windows line breaks become single newlines before the text reaches DrawText.
      text = text?.Replace( "\r\n", "\n" );

      _graphic.SetFont( _font );
      _graphic.SetPen( _border, 1 );
      _graphic.DrawText( text, pointX, pointY, width, height, textLayout );
      _font.Type = typeBak;
    }

    /// <summary>
    /// A null brush stores the transparent brush, so later fills draw nothing visible.
    /// </summary>
    public void setBrush( object brush )
    {
      if ( brush != null )
        SetBrushCore( brush );
      else
        SetBrushCore( Contracts.BRASANOBrush.TransparentBrush );
    }

    public void setFont( object font ) => _font = Contracts.Font.Create( font );

    public void setNewClip( int pointX, int pointY, int width, int height )
    {
      _graphic.SetNewClip( pointX, pointY, width, height, 1 );
    }

    /// <summary>
    /// Non-int arguments fall back to thickness 1, cap 2, minimum 1, maximum 9 and join 0, and
    /// thickness is clamped into [minimum, maximum]: 12 becomes 9 and 0 becomes 1 with the
    /// defaults.
    /// </summary>
    public void setPen( object brush, object thickness, object arrowStyle = null, object capStyleObj = null,
        object minThicknessObj = null, object maxThicknessObj = null, object penLineJoinObj = null, object miterLimitObj = null )
    {
      int iThickness = ConvertToIntOrDefault( thickness, 1 );
      int iCapStyle = ConvertToIntOrDefault( capStyleObj, 2 );
      int iMinThickness = ConvertToIntOrDefault( minThicknessObj, 1 );
      int iMaxThickness = ConvertToIntOrDefault( maxThicknessObj, 9 );
      int iPenLineJoin = ConvertToIntOrDefault( penLineJoinObj, 0 );

      if ( iThickness < iMinThickness )
        iThickness = iMinThickness;

      if ( iThickness > iMaxThickness )
        iThickness = iMaxThickness;

      // A null brush still keeps the clamped thickness and join but drops the arrow and resets the
      // cap to 2.
      if ( brush != null )
        SetPenCore( brush, iThickness, arrowStyle, iCapStyle, iPenLineJoin );
      else
        SetPenCore( Contracts.BRASANOBrush.TransparentBrush, iThickness, null, 2, iPenLineJoin );
    }

    private static readonly Contracts.TextLayout DefaultTextLayout = new Contracts.TextLayout();

    /// <summary>
    /// Only a boxed int is accepted; a long, double or string yields the default.
    /// </summary>
    private static int ConvertToIntOrDefault( object value, int defaultValue )
    {
      if ( !( value is int resultValue ) )
        resultValue = defaultValue;

      return resultValue;
    }

    private static Domain.Core.Common.ResourceValue GetResourceValue( object value )
    {
      if ( value is Domain.Core.Common.ResourceValue resourceValue )
        return resourceValue;

      if ( !( value is string imageValue ) || imageValue.Length == 0 )
        return null;

      return new Domain.Core.Common.ResourceValue( null, imageValue, Domain.Core.Common.ResourceType.Std );
    }

    #region Private Methods

    /// <summary>
    /// Swaps styles 1 and 2 and maps everything else to 0: 1 gives 2, 2 gives 1, 5 gives 0.
    /// </summary>
    private int CornerStyle( int style )
    {
      return ( style == 1 ) ? 2 : ( ( style == 2 ) ? 1 : 0 );
    }

    private void SetBrushCore( object brush ) => _fill = ToBrush( brush );

    /// <summary>
    /// Returns true only after the fill level was pushed to the graphic; drawSymPolygon uses that
    /// result to decide whether to set fill bounds.
    /// </summary>
    private bool SetFillLevel( object fillLevel )
    {
      // Null, strings, numbers and other non-Object type codes mean no fill level.
      if ( fillLevel == null || System.Type.GetTypeCode( fillLevel.GetType() ) != System.TypeCode.Object )
        return false;

      var accessor = PropertyAccessor.Create( fillLevel );
      if ( !(bool)accessor[ "Enable" ] )
        return false;

      _graphic.SetFillLevel( (int)accessor[ "HorizontalFill" ], (int)accessor[ "HorizontalStartPoint" ], (int)accessor[ "VerticalFill" ], (int)accessor[ "VerticalStartPoint" ], ToBrush( accessor[ "BackColor" ] ) );
      return true;
    }

    private Contracts.IBrush ToBrush( object brush )
    {
      return Contracts.BRASANOBrush.ConvertToBrush( brush );
    }

    /// <summary>
    /// Only stores the pen; it reaches the graphic on the next draw call that sets the pen.
    /// </summary>
    private void SetPenCore( object brush, int thickness, object arrowStyle = null, int capStyle = 2,
        int penLineJoin = 0 )
    {
      _border = ToBrush( brush );
      _borderThickness = thickness;
      _strokeArrow = arrowStyle;
      _strokeCap = capStyle;
      _penLineJoin = penLineJoin;
    }
    #endregion
  }
}
