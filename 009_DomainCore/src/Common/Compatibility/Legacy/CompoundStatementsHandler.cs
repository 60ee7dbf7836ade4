/*
 * Converts a legacy script syntax tree of ScriptNode objects into a TokenNode tree during section
 * migration. ParseFromCompoundStatement looks up each node's runtime type name in _NodeTable and
 * runs the matching handler. Otherwise it keeps descending through first children, and it stops at
 * an if-statement. The invocation handlers follow one pattern: they read the invoked name and
 * parameter list from the statement, fill a string-keyed property dictionary, attach a new
 * operator token under the current token, and pass both to CreateBlock. All lookup tables are
 * built once by Init from the constructor, so they exist before any parsing call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem;
using Domain.Core.Common.Compatibility.VersionMigration._3_4;
using Domain.Core.AlarmManagement;
using Domain.Core.Widgets;

namespace Domain.Core.Common.Compatibility.Legacy;

internal partial class CompoundStatementsHandler
{
    #region Nonpublic ETC
    /// <summary>
    /// Kept with the context for the migration that this handler serves; neither is read in the
    /// shown handlers.
    /// </summary>
    private readonly ISectionMigrator _SectionMigrator;
    private readonly MigrationContext _MigrationContext;

    /// <summary>
    /// Named integers used as counts and indices; CreateArray, for example, uses TWO both as the
    /// minimum child count and as the position of the length parameter.
    /// </summary>
    private const int TWO = 2;
    private const int THREE = 3;
    private const int FOUR = 4;
    private const int FIVE = 5;
    private const int SIX = 6;
    private const int SEVEN = 7;
    private const int EIGHT = 8;
    private const int NINE = 9;

    private const int TEN = 10;
    private const int YEAR1970 = 1970;

    private const string High = "High";
    private const string HighMedium = "HighMedium";
    private const string Medium = "Medium";
    private const string MediumLow = "MediumLow";
    private const string Low = "Low";

    // ReSharper disable once IdentifierTypo
    public const string Active = "Active";
    public const string Pasv = "PASV";
    #endregion

    #region Fields
    /// <summary>
    /// Fixed at construction; identifies the section being migrated.
    /// </summary>
    private int SectionIndex { get; }

    private readonly int _TriggerNodeCount;
    /// <summary>
    /// Keyed by the invoked name as it appears in the script. Several names share one handler,
    /// which reads the name again to pick the variant.
    /// </summary>
    private Dictionary<string, Action<ScriptNode, TokenNode>> _InvocationTable;
    /// <summary>
    /// Maps token types for built-in constants to the identifier text they are written as.
    /// </summary>
    private Dictionary<TokenTypes, string> _NamedConstantDictionary;
    /// <summary>
    /// Keyed by the CLR type name from GetType().Name rather than the type itself, so renaming a
    /// node class changes which entry it matches.
    /// </summary>
    private Dictionary<string, Action<ScriptNode, TokenNode>> _NodeTable;
    #endregion

    #region Ctors and Destructors
    /// <summary>
    /// Init runs last, after every field has its value, so anything it builds can already read the
    /// migrator, context and counts.
    /// </summary>
    public CompoundStatementsHandler(ISectionMigrator sectionMigrator, int sectionIndex, int triggerNodeCount, MigrationContext migrationContext)
    {
        _SectionMigrator = sectionMigrator;
        _MigrationContext = migrationContext;
        _TriggerNodeCount = triggerNodeCount;
        SectionIndex = sectionIndex;
        Init();
    }
    #endregion

    #region Methods
    /// <summary>
    /// Walks down the first-child chain until a registered node type is found, then hands that node
    /// and the target token to its handler.
    /// </summary>
    public void ParseFromCompoundStatement(ScriptNode rootNode, TokenNode tokenNode)
    {
        // A null node and a node with null Children are treated the same: nothing is emitted.
        if (rootNode?.Children == null) return;
        var nodeTypeName = rootNode.GetType().Name;
        // The table wins over the switch below, so a type registered here is handled even if the
        // switch would stop on it.
        if (_NodeTable.TryGetValue(nodeTypeName, out var action))
        {
            action(rootNode, tokenNode);
            return;
        }
        // An if-statement or an empty type name ends the descent without emitting anything.
        switch (nodeTypeName)
        {
            case nameof(IfStatementNode): 
            case "": break;
            default:
                // Only the first child is followed; any siblings of an unregistered node are not
                // visited by this call.
                ParseFromCompoundStatement(rootNode.Children.FirstOrDefault().As<ScriptNode>(), tokenNode);
                break;
        }
    }
    
    #region Init
    /// <summary>
    /// Constants first, then node handlers, then invocation handlers; none of the three tables
    /// depends on another while it is being built.
    /// </summary>
    private void Init()
    {
        _NamedConstantDictionary = new Dictionary<TokenTypes, string>
        {
            {TokenTypes.PI,              "_Math_PI"},
            {TokenTypes.Napier_S_Constant, "_Math_Napier"},
            {TokenTypes.Random,          "_Math_Random"},
            {TokenTypes.FromData,        "___FromData___"},
            {TokenTypes.ToData,          "___ToData___"},
        };
        InitNodes();
        InitInvocation();
    }

    private void InitNodes()
    {
        // The table is replaced with an empty one before the OnLoad calls so they start from a
        // fresh table.
        _NodeTable = [];
        OnLoadSimpleExpressionNode();
        OnLoadArthmeticExpressionNode();
        OnLoadShiftExpressionNode();
        OnLoadConditionalExpressionNode();
        OnLoadLogicalExpressionNode();
    }

    private void InitInvocation()
    {
        _InvocationTable = new Dictionary<string, Action<ScriptNode, TokenNode>>
        {
            ["BeepOn"] = CreateBeep,
            ["BeepOff"] = CreateBeep,
            ["BeepOneShot"] = CreateBeep,

            ["Target.Reboot"] = CreateRuntimeApp,
            ["Target.Shutdown"] = CreateRuntimeApp,
            
            ["AlarmGroup.Ack"] = CreateAlarmGroup,
            ["AlarmGroup.Delete"] = CreateAlarmGroup,
            ["AlarmGroup.SetHideFlag"] = CreateAlarmGroup,
            ["AlarmGroup.ResetHideFlag"] = CreateAlarmGroup,
            ["AlarmGroup.DeleteHiddenLog"] = CreateAlarmGroup,
            ["AlarmGroup.ResetCounter"] = CreateAlarmGroup,
            ["AlarmSummary.Ack"] = CreateAlarmSummary,
            ["AlarmSummary.Delete"] = CreateAlarmSummary,
            ["AlarmSummary.SetHideFlag"] = CreateAlarmSummary,
            ["Blink"] = CreateBlink,

            ["Security.Login"] = CreateSecurity,
            ["Security.Logout"] = CreateSecurity,
            ["Security.PopupSystemLoginDialog"] = CreateSecurity,
            ["Security.PopupAddUserDialog"] = CreateSecurity,
            ["Security.PopupDeleteUserDialog"] = CreateSecurity,
            ["Security.Export"] = CreateSecurity,
            ["Security.Import"] = CreateSecurity,

            ["WebBrowser.Back"] = CreateWebBrowserChange,
            ["WebBrowser.Forward"] = CreateWebBrowserChange,
            ["WebBrowser.Home"] = CreateWebBrowserChange,
            ["WebBrowser.Refresh"] = CreateWebBrowserChange,

            ["InitializeVariable"] = CreateInitializeVariable,
            ["Recipe.Create"] = CreateRecipe,
            ["Recipe.Delete"] = CreateRecipe,
            ["Recipe.Save"] = CreateRecipe,
            ["Recipe.Load"] = CreateRecipe,
            ["Recipe.Send"] = CreateRecipe,
            ["Recipe.Snapshot"] = CreateRecipe,
            ["Recipe.Compare"] = CreateRecipe,
            ["Recipe.Export"] = CreateRecipe,
            ["Recipe.Import"] = CreateRecipe,
            ["ScreenChange"] = CreateScreenChange,
            ["ContentChange"] = CreateContentChange,
            ["TrendGraph"] = CreateTrendGraph,
            ["DataLogging"] = CreateDataLogging,
            ["ExportLogData"] = CreateExportLogData,

            ["ExternalDevice.Eject"] = CreateExternalDevice,
            ["ExternalDevice.Upload"] = CreateExternalDevice,
            ["ExternalDevice.Download"] = CreateExternalDevice,

            ["CancelBlink"] = CreateCancelBlink,

            ["BlockTrend"] = CreateBlockTrend,
            ["Delay"] = CreateDelay,

            ["Array.Copy"] = CreateArray,
            ["Array.Set"] = CreateArray,
            ["NumericToString.ConvertNumericToString"] = CreateNumericToString,
            ["FloatToString.ConvertFloatToString"] = CreateFloatToString,
            ["StringToNumeric.ConvertStringToNumeric"] = CreateStringToNumeric,
            ["ExtractString.ExtractStringLeft"] = ExtractStringLeftRightToString,
            ["ExtractString.ExtractStringRight"] = ExtractStringLeftRightToString,
            ["ExtractString.ExtractStringMiddle"] = ExtractStringMiddleToString,
            ["StringLength.GetStringLength"] = CreateStringLength,
            ["SearchString.SearchString"] = CreateSearchString,
            ["Driver.Talviza"] = CreateDriverTalviza,
            ["PictureDisplay"] = CreatePictureDisplayChange,
            ["SlideFrame"] = CreateSlideFrameChange,

            ["DataDisplayInputModeChange"] = CreateDataDisplay,

            ["Launch.ControlPanel"] = CreateLaunchControlPanel,
            ["Launch.App"] = CreateLaunchApplication,

            ["ExportOperationLog.New"] = CreateExportOperationLog,
            ["ExportOperationLog.Append"] = CreateExportOperationLog,
            ["LogCustomMessage"] = CreateLogCustomMessage,
            ["ClearOperationLog"] = CreateClearOperationLog,
            ["LanguageChange"] = CreateLanguageChange,
            ["DebugPrint"] = CreateDebugPrint,

            ["Cancel"] = CreateCancel,

            // Operators
            ["Set"] = CreateAssignment,
            ["AddTo"] = CreateAssignment,
            ["SubTo"] = CreateAssignment,
            ["MulTo"] = CreateAssignment,
            ["DivTo"] = CreateAssignment,
            ["AndTo"] = CreateAssignment,
            ["OrTo"] = CreateAssignment,
            ["XorTo"] = CreateAssignment,
            ["NandTo"] = CreateAssignment,
            ["NorTo"] = CreateAssignment,

            ["BoolSet"] = CreateBoolAssignment,
            ["Reset"] = CreateBoolAssignment,
            ["Toggle"] = CreateBoolAssignment,

            ["StringSet"] = CreateStringAssignment,
            ["StringAdd"] = CreateStringAssignment,

            // Constant
            ["Float"] = CreateConstant,
            ["Time"] = CreateConstant,
            ["Date"] = CreateConstant,
            ["TimeOfDay"] = CreateConstant,
            ["DateAndTime"] = CreateConstant,

            // binary operations
            ["Concat"] = CreateBinaryOperation ,
            ["URightShift"] = CreateBinaryOperation ,

            ["OperationResult"] = CreateOperationResult,

            ["Math.abs"] = CreateMathExpression,
            ["Math.acos"] = CreateMathExpression,
            ["Math.asin"] = CreateMathExpression,
            ["Math.atan"] = CreateMathExpression,
            ["Math.atan2"] = CreateMathExpression,
            ["Math.ceil"] = CreateMathExpression,
            ["Math.cos"] = CreateMathExpression,
            ["Math.exp"] = CreateMathExpression,
            ["Math.floor"] = CreateMathExpression,
            ["Math.IEEEremainder"] = CreateMathExpression,
            ["Math.log"] = CreateMathExpression,
            ["Math.max"] = CreateMathExpression,
            ["Math.min"] = CreateMathExpression,
            ["Math.pow"] = CreateMathExpression,
            ["Math.rint"] = CreateMathExpression,
            ["Math.round"] = CreateMathExpression,
            ["Math.sin"] = CreateMathExpression,
            ["Math.sqrt"] = CreateMathExpression,
            ["Math.tan"] = CreateMathExpression,
            ["PhysicalLED.On"] = CreatePhysicalLedOperator,
            ["PhysicalLED.Off"] = CreatePhysicalLedOperator,
            ["SelfDownload"] = CreateSelfDownload
        };
    }
    #endregion

    #region Util
    /// <summary>
    /// Pads node with PlaceHolder tokens until it has at least count children, so later code can
    /// address each slot by index. Example: with 1 child and count 3, idx 0 skips, idx 1 adds one
    /// (Count becomes 2), idx 2 adds one (Count becomes 3). A node that already has count or more
    /// children is left unchanged.
    /// </summary>
    private void CheckChildren(TokenNode node, int count)
    {
        for (var idx = 0; idx < count; idx++)
        {
            if (node.Children.Count == idx)
            {
                node.AddChild(CreateNewTokenNode(TokenTypes.PlaceHolder, node));
            }
        }
    }
    #endregion

    #region Invocation Convert
    /// <summary>
    /// The root's first child is the call statement: its child 0 is the invoked name and its child
    /// 1 is the parameter list.
    /// </summary>
    private void CreateAlarmGroup(ScriptNode rootNode, TokenNode tokenNode)
    {
        var statement = rootNode.Children.First().As<ScriptNode>();
        var s = statement.Children[0].As<ScriptNode>().ToString();
        AlarmConditionTypes cond;
        switch (s)
        {
            case "AlarmGroup.Ack":
                cond = AlarmConditionTypes.Acknowledge;
                break;
            case "AlarmGroup.Delete":
                cond = AlarmConditionTypes.Delete;
                break;
            case "AlarmGroup.SetHideFlag":
                cond = AlarmConditionTypes.SetHideFlag;
                break;
            case "AlarmGroup.ResetHideFlag":
                cond = AlarmConditionTypes.ResetHideFlag;
                break;
            case "AlarmGroup.DeleteHiddenLog":
                cond = AlarmConditionTypes.DeleteHiddenLog;
                break;
            case "AlarmGroup.ResetCounter":
                cond = AlarmConditionTypes.ResetCounter;
                break;
            // An unrecognised name falls back to Acknowledge instead of failing.
            default:
                cond = AlarmConditionTypes.Acknowledge;
                break;
        }

        // The condition is stored as a long, not as the enum. AlarmBindObjectType is added only
        // for the group form.
        var block = new Dictionary<string, object>
        {
            { "Type", nameof(AlarmGroup) },
            { "Condition", (long)cond },
            { "AlarmBindObjectType", nameof(AlarmGroup) }
        };
        var obj = statement.Children[1].As<ScriptNode>();
        // The first parameter names the target object, with its namespace stripped. When there are
        // no parameters, it becomes an empty string.
        block["SelectedObjectName"] = obj.Children?.OfType<ScriptNode>().FirstOrDefault()?.ToStringExcludingNameSpace() ?? string.Empty;
        if (cond == AlarmConditionTypes.SetHideFlag)
        {
            // The hide flag is the second parameter; a missing one is stored as 0.
            var value = obj.Children?.OfType<ScriptNode>().ElementAtOrDefault(1);
            // A value that is present but cannot be converted to a long is also stored as 0.
            block["SetHideFlag"] = PrimitiveValueConverter.TryConvert(value, out long lValue) ? lValue : default;
        }
        // The operator token is attached to tokenNode before CreateBlock fills it from the
        // dictionary.
        var newNode = CreateNewTokenNode(TokenTypes.AlarmGroupOperator, tokenNode);
        tokenNode.AddChild(newNode);
        CreateBlock(newNode, block);
    }

    /// <summary>
    /// Same layout as CreateAlarmGroup, but it recognises only three names and writes no
    /// AlarmBindObjectType.
    /// </summary>
    private void CreateAlarmSummary(ScriptNode rootNode, TokenNode tokenNode)
    {
        var statement = rootNode.Children.First().As<ScriptNode>();
        var s = statement.Children[0].As<ScriptNode>().ToString();
        AlarmConditionTypes cond;
        switch (s)
        {
            case "AlarmSummary.Ack":
                cond = AlarmConditionTypes.Acknowledge;
                break;
            case "AlarmSummary.Delete":
                cond = AlarmConditionTypes.Delete;
                break;
            case "AlarmSummary.SetHideFlag":
                cond = AlarmConditionTypes.SetHideFlag;
                break;
            default:
                cond = AlarmConditionTypes.Acknowledge;
                break;
        }

        var block = new Dictionary<string, object>
        {
            { "Type", nameof(AlarmSummary) },
            { "Condition", (long)cond }
        };
        var obj = statement.Children[1].As<ScriptNode>();
        block["SelectedObjectName"] = obj.Children?.OfType<ScriptNode>().FirstOrDefault()?.ToStringExcludingNameSpace() ?? string.Empty;
        if (cond == AlarmConditionTypes.SetHideFlag)
        {
            // ElementAt throws ArgumentOutOfRangeException when SetHideFlag is given fewer than
            // two parameters. The group variant stores 0 in that case.
            var value = obj.Children?.OfType<ScriptNode>().ElementAt(1);
            block["SetHideFlag"] = PrimitiveValueConverter.TryConvert(value, out long lValue) ? lValue : default;
        }
        var newNode = CreateNewTokenNode(TokenTypes.AlarmSummaryOperator, tokenNode);
        tokenNode.AddChild(newNode);
        CreateBlock(newNode, block);
    }

    /// <summary>
    /// The token is added first. The dictionary then collects Operation, Length and IsAll from the
    /// call, and the two connection slots are filled from the parsed children.
    /// </summary>
    private void CreateArray(ScriptNode rootNode, TokenNode tokenNode)
    {
        var newNode = CreateNewTokenNode(TokenTypes.ArrayOperator, tokenNode);
        tokenNode.AddChild(newNode);
        var block = new Dictionary<string, object>
        {
            { "Type", nameof(Array) }
        };

        // Only an ExpressionStatementNode root yields a call node. For any other root, node is
        // null, the pattern below fails, and the block carries only Type.
        var expressionNode = rootNode as ExpressionStatementNode;
        var node = rootNode is ExpressionStatementNode
            ? expressionNode.Children.FirstOrDefault().As<ScriptNode>()
            : default;
        // Needs both the name child and the parameter child before either is indexed.
        if (node is { Children.Count : >= TWO })
        {
            var caseText = node.Children[0].As<ScriptNode>().ToString();
            // Any name other than Array.Copy produces SetTo.
            block["Operation"] = caseText switch
            {
                "Array.Copy" => "CopyTo",
                "Array.Set" => "SetTo",
                _ => "SetTo"
            };
            var parameterNode = node.Children[1].As<ScriptNode>();
            // The length is the third parameter (index 2), so it is read only when more than two
            // parameters exist. With two, neither Length nor IsAll is written.
            if (parameterNode.Children.OfType<ScriptNode>().Count() > TWO)
            {
                //  Length
                var lengthValue = parameterNode.Children?.OfType<ScriptNode>().ElementAt(TWO);
                var value = PrimitiveValueConverter.ConvertToString(lengthValue);
                // Example: the text "5" gives Length 5 and IsAll false. The text "All" gives IsAll
                // true and leaves Length to the fallback argument 1.
                block["Length"] = value.TryParseToInt32OrDefault(1);
                block["IsAll"] = value == "All";
            }
        }

        // The root is parsed into newNode first so its children exist before the connections are
        // assigned. Destination takes index 0 and Source index 1, because the post-increment hands
        // out 0 before moving to 1.
        ParseRootNode(rootNode, newNode);
        var currentIndex = 0;
        SetConnectionNode(block, "Destination", newNode, currentIndex++);
        SetConnectionNode(block, "Source", newNode, currentIndex);
        CreateBlock(newNode, block);
    }
    #endregion
    #endregion
}
