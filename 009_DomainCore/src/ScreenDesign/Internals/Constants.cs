/*
 * Holds the string keys, element names, dotted element paths, data file names and screen id bounds
 * shared by the screen design code. For example, BlankModifier uses F1 and ScreenId to find the
 * navigation switch in the blank grid and read its screen id. Most entries are compile-time
 * constants, which are copied into each use. The static readonly fields are set when the class is
 * first used, and the two combined file paths need Path.Combine at run time, so they cannot be
 * const.
 */
using System.IO;

namespace Domain.Core.ScreenDesign.Internals;

internal static class Constants
{
    /// <summary>
    /// Must stay above the two paths below. Static readonly initializers run in textual order, so
    /// if this field were declared later it would still be null when they ran. Path.Combine would
    /// then throw, and the type would fail to initialize.
    /// </summary>
    internal static readonly string ResourceValueFolder = "Resources";
    /// <summary>
    /// Path.Combine joins with the platform separator, giving
    /// Resources\ResourceValueFileNameMap.dat on Windows and Resources/ResourceValueFileNameMap.dat
    /// elsewhere. The result is a relative path.
    /// </summary>
    internal static readonly string ResourceValueFilePath = Path.Combine(ResourceValueFolder, "ResourceValueFileNameMap.dat");
    internal static readonly string FolderResourceValueFilePath = Path.Combine(ResourceValueFolder, "FolderValueFileNameMap.dat");
    internal const int MaxScreenId = 19999;
    internal const int MinScreenId = 1;
    internal const string Angle = "Angle";
    /// <summary>
    /// Data file names. All of them share the .dat extension, as do the two map files above and
    /// NavigationSwitchIds.
    /// </summary>
    internal const string DefaultScreenFileName = "Screen.dat";
    internal const string DefaultFolderDatFileName = "Folder.dat";
    internal const string DefaultMetaDataFileName = "Metadata.dat";
    internal const string DefaultHierarchyFileName = "Hierarchy.dat";
    internal const string DefaultScreensFolderFileName = "ScreensFolder.dat";
    internal const string DefaultNumericKeypadFileName = "NumericKeypad.dat";
    internal const string DefaultStringKeypadFileName = "StringKeypad.dat";
    internal const string ScreenDefaultFolderName = "Screens";
    internal const string ContentDefaultFolderName = "Contents";
    internal const string MasterScreen = "MasterScreen";
    internal const string NavigationSwitchIds = "NavigationSwitchIds.dat";
    internal const string LeftExpander = "LeftExpander";
    /// <summary>
    /// This dotted path spells out MainScreen, LeftGrid and LeftStackPanel joined by dots, but as
    /// its own literal. Renaming any of those three constants does not update it.
    /// </summary>
    internal const string LeftNavigationSwitchStackPanel = "_MainScreen._LeftGrid._StackPanel";
    internal const string LeftStackPanel = "_StackPanel";
    internal const string LeftGrid = "_LeftGrid";
    /// <summary>
    /// Same pattern: MainScreen and LeftGrid joined by a dot, written out separately from both.
    /// </summary>
    internal const string LeftNavigationSwitchLeftGrid = "_MainScreen._LeftGrid";
    /// <summary>
    /// MainScreen and ToggleSwitch joined by a dot, as a separate literal.
    /// </summary>
    internal const string LeftNavigationSwitchToggleSwitch = "_MainScreen._ToggleSwitch";
    internal const string LeftSwitches = "Left.Switches";
    /// <summary>
    /// Composed at compile time. For example, LeftSwitchesWidth is "Left.Switches.Width", so
    /// changing LeftSwitches renames the whole group of nine keys at once.
    /// </summary>
    internal const string LeftSwitchesWidth = LeftSwitches + ".Width";
    internal const string LeftSwitchesHeight = LeftSwitches + ".Height";
    internal const string LeftSwitchesFill = LeftSwitches + ".Fill";
    internal const string LeftSwitchesBorder = LeftSwitches + ".Border";
    internal const string LeftSwitchesThickness = LeftSwitches + ".Thickness";
    internal const string LeftSwitchesShowLabel = LeftSwitches + ".ShowLabel";
    internal const string LeftSwitchesTextColor = LeftSwitches + ".TextColor";
    internal const string LeftSwitchesFont = LeftSwitches + ".Font";
    internal const string LeftSwitchesTextLayout = LeftSwitches + ".TextLayout";
    internal const string LeftSwitchesShowIcon = LeftSwitches + ".ShowIcon";
    /// <summary>
    /// Distinct from LeftExpander above. This one is dotted, "Left.Expander", and is the prefix of
    /// the four expander keys below; for example, LeftExpanderFill is "Left.Expander.Fill".
    /// </summary>
    internal const string ScreenFolderLeftExpander = "Left.Expander";
    internal const string LeftExpanderWidth = ScreenFolderLeftExpander + ".Width";
    internal const string LeftExpanderHeight = ScreenFolderLeftExpander + ".Height";
    internal const string LeftExpanderFill = ScreenFolderLeftExpander + ".Fill";
    internal const string LeftExpanderTextColor = ScreenFolderLeftExpander + ".TextColor";
    internal const string Grid = "Grid";
    internal const string Canvas = "Canvas";
    internal const string StackPanel = "StackPanel";
    internal const string DockPanel = "DockPanel";
    internal const string ScrollGrid = "ScrollGrid";
    internal const string ZoomCanvas = "ZoomCanvas";
    internal const string UniformGrid = "UniformGrid";
    internal const string ScrollCanvas = "ScrollCanvas";
    internal const string ScrollViewer1 = "ScrollViewer1";
    internal const string Body1 = "Body1";
    internal const string ContentDisplay = "ContentDisplay";
    internal const string SlideContentDisplay = "SlideContentDisplay";
    /// <summary>
    /// BlankModifier reads this property from the F1 switch and unboxes it to int, so the stored
    /// value must be a boxed int.
    /// </summary>
    internal const string ScreenId = "ScreenId";
    internal const string MainScreen = "_MainScreen";
    /// <summary>
    /// Key into the blank grid's Children. BlankModifier uses it to find the navigation switch
    /// before replacing it with a slide content display.
    /// </summary>
    internal const string F1 = "F1";
    internal const string ToggleSwitch = "_ToggleSwitch";
    /// <summary>
    /// NavigationSwitch and this entry differ only by the leading underscore. The dotted keys
    /// NavigationSwitchIconPath, NavigationSwitchSecurityLevel and NavigationSwitchLabel use the
    /// form without the underscore as their prefix.
    /// </summary>
    internal const string NavigationSwitchWithUnderscore = "_NavigationSwitch";
    internal const string NavigationSwitch = "NavigationSwitch";
    internal const string BackSwitch = "_BackSwitch";
    internal const string Text = "Text";
    internal const string IconPath = "IconPath";
    internal const string ImagePath = "ImagePath";
    internal const string NavigationSwitchIconPath = "NavigationSwitch.IconPath";
    internal const string NavigationSwitchSecurityLevel = "NavigationSwitch.SecurityLevel";
    internal const string SecurityLevel = "SecurityLevel";
    /// <summary>
    /// Equals MainScreen, a dot and Blank1, written out as its own literal.
    /// GraphicsObjectAbsolutePath and SlideScreenNavigationSwitchAbsolutePath below extend this
    /// same text.
    /// </summary>
    internal const string Blank = "_MainScreen.Blank1";
    internal const string Blank1 = "Blank1";
    /// <summary>
    /// Differs from ScreenId only in the case of its final letter. Ordinal string comparison treats
    /// the two as different keys.
    /// </summary>
    internal const string ScreenID = "ScreenID";
    internal const string LeftShift = "<<";
    internal const string Width = "Width";
    internal const string Height = "Height";
    internal const string Fill = "Fill";
    internal const string Border = "Border";
    internal const string Thickness = "Thickness";
    internal const string ShowLabel = "ShowLabel";
    internal const string TextColor = "TextColor";
    internal const string Font = "Font";
    internal const string Menu = "Menu";
    internal const string TextLayout = "TextLayout";
    internal const string ShowIcon = "ShowIcon";
    internal const string Icon = "Icon";
    internal const string IsRemovable = "IsRemovable";
    internal const string IsMovable = "IsMovable";
    internal const string IsSystem = "IsSystem";
    internal const string ArePropertiesEditable = "ArePropertiesEditable";
    internal const string CanUserAddChildren = "CanUserAddChildren";
    internal const string ScrollAreaHeight = "ScrollAreaHeight";
    internal const string ScrollAreaWidth = "ScrollAreaWidth";
    internal const string LocationRow = "Location.Row";
    internal const string Margin = "Margin";
    internal const string MarginLeft = "Margin.Left";
    internal const string MarginRight = "Margin.Right";
    internal const string MarginTop = "Margin.Top";
    internal const string MarginBottom = "Margin.Bottom";
    internal const string Vertical = "Vertical";
    internal const string ObjectAlignmentHorizontal = "ObjectAlignment.Horizontal";
    internal const string ObjectAlignmentVertical = "ObjectAlignment.Vertical";
    internal const string PressText = "Press.Text";
    internal const string ReleaseText = "Release.Text";
    /// <summary>
    /// The Blank path followed by ContentViewBox, giving "_MainScreen.Blank1._ContentViewBox".
    /// </summary>
    internal const string GraphicsObjectAbsolutePath = "_MainScreen.Blank1._ContentViewBox";
    internal const string NavigationId = "NavigationId";
    internal const string Label = "Label";
    internal const string NavigationSwitchLabel = "NavigationSwitch.Label";

    internal const string Columns = "Columns";
    internal const string Rows = "Rows";
    /// <summary>
    /// These are property paths, some with a bracketed row or column index. Constants exist only
    /// for row indexes 0 and 2 and for column index 0.
    /// </summary>
    internal const string FillColorTransparency = "Fill.Color.Transparency";
    internal const string Rows0Height = "Rows[0].Height";
    internal const string Rows2Height = "Rows[2].Height";
    internal const string Columns0Width = "Columns[0].Width";
    internal const string InitialScreenID = "InitialScreenID";
    internal const string Description = "Description";

    #region Slide
    internal const string NavigationType = "NavigationType";

    internal const string FillLevel = "FillLevel";
    /// <summary>
    /// The Blank path followed by F1, the same name BlankModifier looks up in the blank grid's
    /// children.
    /// </summary>
    internal const string SlideScreenNavigationSwitchAbsolutePath = "_MainScreen.Blank1.F1";
    internal const string SlideScreenContentIdList = "ContentIdList";
    /// <summary>
    /// MainScreen joined with SPrev, and in the next entry with SNext, each as a separate literal.
    /// </summary>
    internal const string SlideScreenPrevSwitch = "_MainScreen.S_Prev";
    internal const string SlideScreenNextSwitch = "_MainScreen.S_Next";

    internal const string NumberOfContent = "NumberOfContent";
    internal const string SlideNumber = "SlideNumber";

    internal const string SPrev = "S_Prev";
    internal const string SNext = "S_Next";
    internal const string Prev = "Prev";
    internal const string Next = "Next";
    internal const string ContentViewBox = "_ContentViewBox";
    internal const string Slide = "Slide";
    internal const string Loop = "Loop";
    internal const string Gesture = "Gesture";
    internal const string Direction = "Direction";
    internal const string Indicator = "Indicator";
    internal const string Visibility = "Visibility";
    internal const string IndicatorPositionVSlide = "IndicatorPositionVSlide";
    internal const string IndicatorPositionHSlide = "IndicatorPositionHSlide";
    /// <summary>
    /// Composed keys: SlideLoop is "Slide.Loop" and SlideIndicatorPositionVSlide is
    /// "Slide.IndicatorPositionVSlide". SlideShowSwitch alone uses a written suffix instead of a
    /// constant.
    /// </summary>
    internal const string SlideLoop = Slide + "." + Loop;
    internal const string SlideGesture = Slide + "." + Gesture;
    internal const string SlideDirection = Slide + "." + Direction;
    internal const string SlideIndicator = Slide + "." + Indicator;
    internal const string SlideIndicatorPositionVSlide = Slide + "." + IndicatorPositionVSlide;
    internal const string SlideIndicatorPositionHSlide = Slide + "." + IndicatorPositionHSlide;
    internal const string SlideShowSwitch = Slide + ".ShowSwitch";
    #endregion

    #region Icon Navigation
    internal const string SHome = "S_Home";
    #endregion

    #region Icon Navigation

    //Control Names
    internal const string Switch = "Switch";
    /// <summary>
    /// MainScreen, ScrollViewer1 and Body1 joined by dots. IconScrollViewerAbsolutePath is the same
    /// path one level up.
    /// </summary>
    internal const string IconScreenNavigationSwitchAbsolutePath = "_MainScreen.ScrollViewer1.Body1";
    internal const string IconScrollViewerAbsolutePath = "_MainScreen.ScrollViewer1";

    // Commands
    internal const string IconFill = "Icon.Fill";
    internal const string IconSwitches = "Icon.Switches";
    /// <summary>
    /// IconSwitchesFill is "Icon.Switches.Fill". IconFill above is a separate literal, "Icon.Fill",
    /// and is not built from IconSwitches.
    /// </summary>
    internal const string IconSwitchesFill = IconSwitches + ".Fill";
    internal const string IconSwitchesBorder = IconSwitches + ".Border";
    internal const string IconSwitchesThickness = IconSwitches + ".Thickness";
    internal const string IconSwitchesShowLabel = IconSwitches + ".ShowLabel";
    internal const string IconSwitchesTextColor = IconSwitches + ".TextColor";
    internal const string IconSwitchesFont = IconSwitches + ".Font";
    internal const string IconSwitchesTextLayout = IconSwitches + ".TextLayout";
    internal const string IconSwitchesShowIcon = IconSwitches + ".ShowIcon";
    internal const string IconNumberOfRows = "Icon.NumberOfRows";
    internal const string IconNumberOfColumns = "Icon.NumberOfColumns";

    #endregion Icon Navigation

    #region Display Framework

    // Properties
    internal const string EnableHeader = "EnableHeader";
    internal const string EnableFooter = "EnableFooter";
    internal const string HeaderHeight = "HeaderHeight";
    internal const string FooterHeight = "FooterHeight";
    internal const string HeaderFill = "HeaderFill";
    internal const string FooterFill = "FooterFill";

    // Control Names
    internal const string FooterCanvas = "_FooterCanvas";
    internal const string HeaderCanvas = "_HeaderCanvas";

    #endregion Display Framework

    // Class Names
    internal const string AlarmSummary = "AlarmSummary";
    internal const string IngredientViewer = "IngredientViewer";
    internal const string PictureDisplay = "PictureDisplay";
    internal const string WebBrowser = "WebBrowser";
    internal const string HardwareConfiguration = "HardwareConfiguration";
    internal const string GroupObject = "GroupObject";
    internal const string FileManager = "FileManager";

    // In resource File.
    internal static readonly string ApplicationScreensCount = "APPLICATION_LIMIT_SCREEN";
    internal static readonly string ScreensCountError = "ERRORS_MAX_SCREENS";
    internal static readonly string ContentCountError = "ERRORS_MAX_CONTENTS";
    internal static readonly string ContentFolderCountError = "APPLICATION_LIMIT_CONTENT_FOLDER";

    internal static readonly string ScreenCount = "ScreenCount";
    internal static readonly string ContentCount = "ContentCount";
}
