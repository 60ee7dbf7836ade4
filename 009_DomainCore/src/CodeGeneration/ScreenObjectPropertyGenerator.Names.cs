/*
 * Holds the fixed strings this partial class compares screen design data against. Some are written
 * out here and the rest reuse shared constants, so those stay identical to the names used
 * elsewhere.
 */
namespace Domain.Core.CodeGeneration
{
    /// <summary>
    /// Object subtypes, system object names and property names the screen object property
    /// generator tests against, as the screen design stores them.
    /// </summary>
    internal partial class ScreenObjectPropertyGenerator
    {
        #region Object subtypes

        /// <summary>
        /// GroupObject, NavigationSwitch and Grid are written out here, while the other subtypes
        /// take their names from GraphicObjects. A rename in GraphicObjects carries through on its
        /// own, but these three literals must be edited by hand.
        /// </summary>
        private const string GroupObjectType = "GroupObject";
        private const string NumericDisplayType = GraphicObjects.NumericDisplay;
        private const string TrendGraphType = GraphicObjects.TrendGraph;
        private const string BlockTrendSubType = GraphicObjects.BlockTrend;
        private const string ContentDisplayType = GraphicObjects.ContentDisplay;
        private const string NavigationSwitchType = "NavigationSwitch";
        private const string GridType = "Grid";
        private const string ScrollCanvasType = GraphicObjects.ScrollCanvas;
        private const string ScrollGridType = GraphicObjects.ScrollGrid;
        private const string ZoomCanvasType = GraphicObjects.ZoomCanvas;

        /// <summary>
        /// Type of the FillLevel animation struct whose BackColor is written as a colour.
        /// </summary>
        private const string FillLevelType = "FillLevel";

        #endregion Object subtypes

        #region Converter types

        /// <summary>
        /// nameof gives the enum member's name, so UnitType is "Unit" and ScaleType is "Scale".
        /// Renaming a ConverterType member changes the compared string, and stored data that still
        /// uses the old name would stop matching.
        /// </summary>
        private const string UnitType = nameof(ConverterManagement.ConverterType.Unit);
        private const string ScaleType = nameof(ConverterManagement.ConverterType.Scale);
        private const string RangeType = nameof(ConverterManagement.ConverterType.Range);
        private const string ExpressionType = nameof(ConverterManagement.ConverterType.Expression);

        #endregion Converter types

        #region System object names

        /// <summary>
        /// Three of these names begin with an underscore and Blank1 does not. Matching uses the
        /// exact text, so the underscore is part of each name.
        /// </summary>
        private const string Blank1Name = "Blank1";
        private const string HeaderCanvasName = "_HeaderCanvas";
        private const string FooterCanvasName = "_FooterCanvas";
        private const string LeftGridName = "_LeftGrid";

        #endregion System object names

        #region Property names

        /// <summary>
        /// Width, Height, Visibility, Columns, Rows and Margin are literals here. StartElement,
        /// Source and Variable come from the screen design constants, so their stored spelling is
        /// defined in one shared place.
        /// </summary>
        private const string WidthPropertyName = "Width";
        private const string HeightPropertyName = "Height";
        private const string VisibilityPropertyName = "Visibility";
        private const string ColumnsPropertyName = "Columns";
        private const string RowsPropertyName = "Rows";
        private const string MarginPropertyName = "Margin";
        private const string StartElementPropertyName = CodeGenerationConstants.ScreenDesignConstants.StartElement;
        private const string SourcePropertyName = CodeGenerationConstants.ScreenDesignConstants.Source;
        private const string VariablePropertyName = CodeGenerationConstants.ScreenDesignConstants.Variable;
        private const string GroupName = "GroupName";
        private const string IsSystemPropertyName = "IsSystem";
        /// <summary>
        /// Both image path names and Icon are taken from CommonConstants rather than written here.
        /// IconPropertyName below is a separate literal.
        /// </summary>
        private const string ImagePath = CommonConstants.ImagePath;
        private const string RuntimeImagePath = CommonConstants.RuntimeImagePath;
        private const string Icon = CommonConstants.Icon;
        private const string BackColor = "BackColor";

        /// <summary>
        /// A navigation switch's own Icon property is the flag that shows its icon (its default
        /// comes from the screen folder's Switches.ShowIcon).
        /// </summary>
        private const string IconPropertyName = "Icon";

        #endregion Property names
    }
}
