/*
 * These methods turn parsed script syntax nodes into token-tree nodes for operator and value
 * blocks, one method per kind of script call. The usual sequence is: create a token node of the
 * wanted type, attach it under the caller's token node, fill a property dictionary with a "Type"
 * string and values read from fixed argument positions in the syntax tree, then pass node and
 * dictionary to CreateBlock. Several methods first recurse through ParseFromCompoundStatement or
 * ParseRootScriptNode to build child tokens. SetConnectionNode then reads those children back by
 * index, so the parse calls must come before the connection lookups. The shortest methods hand
 * everything to CreateTokenNode or CreateTokenWithChild along with a token-building callback.
 */
#nullable disable
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem;
using Domain.Core.PropertySystem;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Domain.Core.Common.Compatibility.Legacy
{
    internal partial class CompoundStatementsHandler
    {
        /// <summary>
        /// 定数解析.
        /// </summary>
        /// <param name="rootNode">Root node.</param>
        /// <param name="tokenNode">TokenNode.</param>
        private void CreateConstant(ScriptNode rootNode, TokenNode tokenNode)
        {
            // The node is created and attached before the properties are known, so it stays in the
            // tree even on the early-return path below.
            var node = this.CreateNewTokenNode(TokenTypes.Constant, tokenNode);
            tokenNode.AddChild(node);

            var properties = new Dictionary<string, object>();

            // The check is on the runtime type name, not the type, and needs two children: the
            // constructor name at index 0 and its argument list at index 1. For example,
            // Date(2020, 5, 7) gives constructor "Date" and a body whose children are 2020, 5 and
            // 7.
            if (rootNode.GetType().Name == "InvocationExpressionNode" && rootNode.Children.Count > 1)
            {
                var constructor = rootNode.Children[0].As<ScriptNode>()
                    .ToString();

                var body = rootNode.Children[1].As<ScriptNode>();
                switch (constructor)
                {
                    case "Float":
                    case "Double":
                        if (body.Children.Count > 0)
                        {
                            // The conditional expression has type double, so a failed conversion
                            // stores 0.0 rather than an int zero, and Value is a boxed double
                            // either way.
                            properties["Value"] = PrimitiveValueConverter.TryConvert<double>(body.Children[0], out var d) ? d : 0;
                            properties["Type"] = "Double";
                        }

                        break;
                    case "Time":
                        if (body.Children.Count > 0)
                        {
                            // With no argument, neither Value nor Type is set, and CreateBlock
                            // receives an empty dictionary.
                            properties["Value"] = PrimitiveValueConverter.TryConvert<int>(body.Children[0], out var i) ? i : 0;
                            properties["Type"] = "Time";
                        }

                        break;
                    case "Date":
                        // Three arguments are required. Year falls back to YEAR1970 and month to
                        // 1. Day goes through ToString and a string parse, while year and month
                        // use PrimitiveValueConverter.
                        if (body.Children.Count > 2)
                        {
                            var year = body.Children[0];
                            var month = body.Children[1];
                            var day = body.Children[2].ToString() ?? "1";

                            if (!PrimitiveValueConverter.TryConvert<int>(year, out var y))
                            {
                                y = YEAR1970;
                            }

                            if (!PrimitiveValueConverter.TryConvert<int>(month, out var m))
                            {
                                m = 1;
                            }

                            // Converted values are not range-checked here, so a month of 13 or a
                            // day of 31 in April makes the DateTime constructor below throw
                            // ArgumentOutOfRangeException.
                            if (!day.TryParseToInt32(out var d))
                            {
                                d = 1;
                            }

                            // Value holds the ToUnixTime result for midnight of the given date,
                            // and any failed parts are replaced by their defaults first.
                            properties["Value"] = new DateTime(y, m, d).ToUnixTime();
                            properties["Type"] = "Date";
                        }

                        break;
                    case "TimeOfDay":
                        if (body.Children.Count > 2)
                        {
                            var h = PrimitiveValueConverter.TryConvert<int>(body.Children[0], out var hour) ? hour : 0;
                            var m = PrimitiveValueConverter.TryConvert<int>(body.Children[1], out var minute) ? minute : 0;
                            var s = PrimitiveValueConverter.TryConvert<int>(body.Children[2], out var second) ? second : 0;
                            // The clock time is placed on January 1 of YEAR1970, and each part
                            // that fails to convert becomes 0.
                            var value = new DateTime(YEAR1970, 1, 1, h, m, s).ToUnixTime();
                            // The two checks must run in this order. A value at or above twice
                            // TimeOfDayMax is clamped to TimeOfDayMax - 1, which then passes the
                            // second check unchanged. A value from TimeOfDayMax up to just under
                            // twice it is reset to 0. If the checks were swapped, both ranges
                            // would end up as 0.
                            if (value >= (UnixTime.TimeOfDayMax * 2))
                            {
                                value = UnixTime.TimeOfDayMax - 1;
                            }

                            if (value >= UnixTime.TimeOfDayMax)
                            {
                                value = 0;
                            }

                            properties["Value"] = value;
                            properties["Type"] = "TimeOfDay";
                        }

                        break;
                    case "DateAndTime":
                        // Six arguments are required, in the order year, month, day, hour, minute,
                        // second. A null third child is tolerated by the null-conditional and
                        // defaults to day 1.
                        if (body.Children.Count > 5)
                        {
                            var day = body.Children[2]?.ToString();
                            day ??= "1";

                            var y = PrimitiveValueConverter.TryConvert<int>(body.Children[0], out var year) ? year : YEAR1970;
                            var mo = PrimitiveValueConverter.TryConvert<int>(body.Children[1], out var month) ? month : 1;
                            if (!day.TryParseToInt32(out var d))
                            {
                                d = 1;
                            }

                            var h = PrimitiveValueConverter.TryConvert<int>(body.Children[3], out var hour) ? hour : 0;
                            var mi = PrimitiveValueConverter.TryConvert<int>(body.Children[4], out var minute) ? minute : 0;
                            var s = PrimitiveValueConverter.TryConvert<int>(body.Children[5], out var second) ? second : 0;

                            // The same range rule as Date applies: an out-of-range part converted
                            // from the script makes the DateTime constructor throw.
                            properties["Value"] = new DateTime(y, mo, d, h, mi, s).ToUnixTime();
                            properties["Type"] = "DateAndTime";
                        }

                        break;
                    // Any other constructor name leaves the method before CreateBlock, so no block
                    // properties are produced for it.
                    default:
                        return;
                }
            }
            else
            {
                // A plain literal is tried as Int64 first, then Boolean, then kept as a string,
                // and this order decides the type. For example, "42" becomes Long 42, "true"
                // becomes Bool true, and "abc" goes to the string branch through
                // ToaHelper.ReturnFromParserString.
                if (rootNode.Expression.TryParseToInt64(out var value))
                {
                    properties["Value"] = value;
                    properties["Type"] = "Long";
                }
                else if (rootNode.Expression.TryParseToBoolean(out var b))
                {
                    properties["Value"] = b;
                    properties["Type"] = "Bool";
                }
                else
                {
                    properties["Value"] = ToaHelper.ReturnFromParserString(rootNode.Expression);
                    properties["Type"] = "String";
                }
            }

            // CreateBlock receives the Value and Type pair built by whichever branch matched.
            this.CreateBlock(node, properties);
        }

        /// <summary>
        /// コンテンツ変更オペレータ生成.
        /// </summary>
        /// <param name="rootNode">Root node.</param>
        /// <param name="tokenNode">TokenNode.</param>
        private void CreateContentChange(ScriptNode rootNode, TokenNode tokenNode)
        {
            var node = this.CreateNewTokenNode(TokenTypes.ContentChangeOperator, tokenNode);
            tokenNode.AddChild(node);

            var properties = new Dictionary<string, object>
            {
                { "Type", "ContentChange" },
            };
            // The node's children are read here, before the loop below parses the arguments into
            // it. Source is therefore added only if the node already has a child carrying a Token
            // at this point.
            var changedToken = node.Children.Count > 0 ? node.Children[0] : null;
            if (changedToken?.Token != null)
            {
                properties.Add("Source", changedToken.Token.UniqueId);
            }

            // The block is created before the argument children are parsed, unlike
            // CreateDebugPrint, which parses first.
            this.CreateBlock(node, properties);

            // First throws InvalidOperationException when rootNode has no ScriptNode children.
            // Each argument of the first child is parsed as a child token of this node.
            foreach (var item in rootNode.Children.OfType<ScriptNode>().First().Children.OfType<ScriptNode>())
            {
                this.ParseFromCompoundStatement(item, node);
            }
        }

        /// <summary>
        /// 表示オペレータ生成.
        /// </summary>
        /// <param name="rootNode">Root node.</param>
        /// <param name="tokenNode">TokenNode.</param>
        private void CreateDataDisplay(ScriptNode rootNode, TokenNode tokenNode)
        {
            // All node creation and property work happens in CreateTokenNode, using the
            // data-display token callback.
            this.CreateTokenNode(TokenTypes.DataDisplayOperator, this.CreateDataDisplayInputModeChangeOperatorToken, rootNode, tokenNode);
        }

        /// <summary>
        /// ロギングオペレータ生成.
        /// </summary>
        /// <param name="rootNode">Root node.</param>
        /// <param name="tokenNode">TokenNode.</param>
        private void CreateDataLogging(ScriptNode rootNode, TokenNode tokenNode)
        {
            var node = this.CreateNewTokenNode(TokenTypes.DataLoggingOperator, tokenNode);
            tokenNode.AddChild(node);

            var properties = new Dictionary<string, object>
            {
                { "Type", "DataLogging" },
            };

            if (rootNode.Children.Count > 0)
            {
                // The first child is read as a call: index 0 is the method and index 1 is the
                // argument list.
                var setter = rootNode.Children.First()
                    .As<ScriptNode>();

                if (setter.Children.Count >= 2)
                {
                    var arguments = setter.Children[1].As<ScriptNode>().Children;
                    // The first argument's name, without its namespace, becomes
                    // SelectedObjectName. It is an empty string when the argument list is null or
                    // empty.
                    var selectedObjectName = arguments?.OfType<ScriptNode>().FirstOrDefault()
                        ?.ToStringExcludingNameSpace()
                        ?? string.Empty;
                    properties["SelectedObjectName"] = selectedObjectName;
                }
            }

            this.CreateBlock(node, properties);
        }

        /// <summary>
        /// デバック出力オペレータ生成.
        /// </summary>
        /// <param name="rootNode">Root node.</param>
        /// <param name="tokenNode">TokenNode.</param>
        private void CreateDebugPrint(ScriptNode rootNode, TokenNode tokenNode)
        {
            var node = this.CreateNewTokenNode(TokenTypes.DebugPrintOperator, tokenNode);
            tokenNode.AddChild(node);

            var properties = new Dictionary<string, object>
            {
                { "Type", "DebugPrint" },
            };
            // The arguments are parsed into child tokens first, so that the SetConnectionNode call
            // below can find child index 0 for Source.
            foreach (var item in rootNode.Children.OfType<ScriptNode>().First().Children.OfType<ScriptNode>())
            {
                this.ParseFromCompoundStatement(item, node);
            }

            this.SetConnectionNode(properties, "Source", node, 0);

            this.CreateBlock(node, properties);
        }

        /// <summary>
        /// ディレイ時間解析.
        /// </summary>
        /// <param name="rootNode">Root node.</param>
        /// <param name="tokenNode">TokenNode.</param>
        private void CreateDelay(ScriptNode rootNode, TokenNode tokenNode)
        {
            var node = this.CreateNewTokenNode(TokenTypes.DelayOperator, tokenNode);
            tokenNode.AddChild(node);

            if (this.IsValidChildrenCount(rootNode))
            {
                // A fixed path is followed: first child, then its second ScriptNode child, then
                // three first-child steps. ElementAt(1) throws ArgumentOutOfRangeException when
                // there are fewer than two ScriptNode children, and the null-conditionals do not
                // guard that case.
                var nodes = rootNode.Children.OfType<ScriptNode>().FirstOrDefault()?.Children.OfType<ScriptNode>().ElementAt(1)?.Children.OfType<ScriptNode>().FirstOrDefault()
                    ?.Children.OfType<ScriptNode>().FirstOrDefault()
                    ?.Children.OfType<ScriptNode>().FirstOrDefault();

                this.ParseFromCompoundStatement(nodes, node);
            }

            // The delay token is built whether or not the children-count check passed.
            this.CreateDelayOperatorToken(node);
        }

        /// <summary>
        /// ドライバーアズビル解析.
        /// </summary>
        /// <param name="rootNode">Root node.</param>
        /// <param name="tokenNode">TokenNode.</param>
        private void CreateDriverTalviza(ScriptNode rootNode, TokenNode tokenNode)
        {
            // All work is delegated to CreateTokenNode with the driver token callback.
            this.CreateTokenNode(TokenTypes.DriverTalvizaOperator, this.CreateDriverTalvizaOperatorToken, rootNode, tokenNode);
        }

        /// <summary>
        /// データロギング出力オペレータ生成.
        /// </summary>
        /// <param name="rootNode">Root node.</param>
        /// <param name="tokenNode">TokenNode.</param>
        private void CreateExportLogData(ScriptNode rootNode, TokenNode tokenNode)
        {
            var node = this.CreateNewTokenNode(TokenTypes.ExportDataLoggingOperator, tokenNode);
            tokenNode.AddChild(node);

            var properties = new Dictionary<string, object>
            {
                { "Type", "ExportLogData" },
            };
            // Both flags default to false and are written to the properties even when the call has
            // no arguments.
            var isLatest = false;
            var enableAppend = false;
            if (rootNode.Children.Count > 0)
            {
                var setter = rootNode.Children.First()
                    .As<ScriptNode>();

                if (setter.Children.Count >= 2)
                {
                    var arguments = setter.Children[1].As<ScriptNode>();
                    // Argument positions are fixed. For example, ExportLogData(obj, true, false)
                    // gives SelectedObjectName "obj", IsLatest true and EnableAppend false.
                    var selectedObjectName = arguments.Children?.OfType<ScriptNode>().FirstOrDefault()
                        ?.ToStringExcludingNameSpace()
                        ?? string.Empty;
                    properties["SelectedObjectName"] = selectedObjectName;

                    // A missing argument or a failed conversion leaves the flag false.
                    var values = arguments.Children?.OfType<ScriptNode>().ElementAtOrDefault(1);
                    PrimitiveValueConverter.TryConvert<bool>(values, out isLatest);

                    // The third argument, at position 2, controls EnableAppend in the same way
                    // that position 1 controls IsLatest.
                    var lastValue = arguments.Children?.OfType<ScriptNode>().ElementAtOrDefault(2);
                    PrimitiveValueConverter.TryConvert<bool>(lastValue, out enableAppend);
                }
            }

            properties["IsLatest"] = isLatest;
            properties["EnableAppend"] = enableAppend;

            this.CreateBlock(node, properties);
        }

        /// <summary>
        /// 画面操作ログへ出力オペレータ生成.
        /// </summary>
        /// <param name="rootNode">Root node.</param>
        /// <param name="tokenNode">TokenNode.</param>
        private void CreateExportOperationLog(ScriptNode rootNode, TokenNode tokenNode)
        {
            var node = this.CreateNewTokenNode(TokenTypes.ExportOperationLogOperator, tokenNode);
            tokenNode.AddChild(node);

            var properties = new Dictionary<string, object>
            {
                { "Type", "ExportOperationLog" },
            };

            // Only the top-level child count is checked. The First and Last calls inside throw
            // InvalidOperationException if any deeper collection on this path is empty.
            if (rootNode.Children.Count > 0)
            {
                // The path leads to the last item of the last child of the first call's first
                // child. The enum value is stored cast to long, and OperationType is left out
                // entirely when the conversion fails.
                if (PrimitiveValueConverter.TryConvert<ExportOperationLogOperationType>(rootNode.Children.First().Children.First().Children.Last().Children.Last(), out var operationType))
                {
                    properties["OperationType"] = (long)operationType;
                }
            }

            this.CreateBlock(node, properties);
        }

        /// <summary>
        /// 外部デバイス操作オペレータ生成.
        /// </summary>
        /// <param name="rootNode">Root node.</param>
        /// <param name="tokenNode">TokenNode.</param>
        private void CreateExternalDevice(ScriptNode rootNode, TokenNode tokenNode)
        {
            var node = this.CreateNewTokenNode(TokenTypes.ExternalDeviceOperator, tokenNode);
            tokenNode.AddChild(node);

            var properties = new Dictionary<string, object>
            {
                { "Type", "ExternalDevice" },
            };
            if (rootNode.Children.Count > 0)
            {
                var setter = rootNode.Children.First()
                    .As<ScriptNode>();

                if (setter.Children.Count > 0)
                {
                    // Operation is the text of the called method at index 0.
                    var operation = setter.Children[0].As<ScriptNode>().ToString();
                    properties["Operation"] = operation;
                }

                if (setter.Children.Count >= 2)
                {
                    var arguments = setter.Children[1].As<ScriptNode>().Children;
                    var storage = arguments?.OfType<ScriptNode>().FirstOrDefault();
                    // The result of TryConvert is ignored, so Storage is written from value
                    // whether or not the first argument converted.
                    PrimitiveValueConverter.TryConvert<Storages>(storage, out var value);
                    properties["Storage"] = PrimitiveValueConverter.ConvertToString(value);
                }
            }

            this.CreateBlock(node, properties);
        }

        /// <summary>
        /// 変数初期化オペレータ生成.
        /// </summary>
        /// <param name="rootNode">Root node.</param>
        /// <param name="tokenNode">TokenNode.</param>
        private void CreateInitializeVariable(ScriptNode rootNode, TokenNode tokenNode)
        {
            var node = this.CreateNewTokenNode(TokenTypes.InitializeVariableOperator, tokenNode);
            tokenNode.AddChild(node);

            // No arguments are read from rootNode, so the block carries only its Type.
            var properties = new Dictionary<string, object>
            {
                { "Type", "InitializeVariable" },
            };

            this.CreateBlock(node, properties);
        }

        /// <summary>
        /// 表示言語変更オペレータ生成.
        /// </summary>
        /// <param name="rootNode">Root node.</param>
        /// <param name="tokenNode">TokenNode.</param>
        private void CreateLanguageChange(ScriptNode rootNode, TokenNode tokenNode)
        {
            // Node creation is delegated to CreateTokenWithChild with the language-change token
            // callback.
            this.CreateTokenWithChild(TokenTypes.LanguageChangeOperator, this.CreateLanguageChangeOperatorToken, rootNode, tokenNode);
        }

        /// <summary>
        /// PCアプリケーション起動オペレータ生成.
        /// </summary>
        /// <param name="rootNode">Root node.</param>
        /// <param name="tokenNode">TokenNode.</param>
        private void CreateLaunchApplication(ScriptNode rootNode, TokenNode tokenNode)
        {
            this.CreateTokenNode(TokenTypes.PCApplicationOperator, this.CreateLaunchApplicationOperatorToken, rootNode, tokenNode);
        }

        /// <summary>
        /// 操作端末制御パネル起動オペレータ生成.
        /// </summary>
        /// <param name="rootNode">Root node.</param>
        /// <param name="tokenNode">TokenNode.</param>
        private void CreateLaunchControlPanel(ScriptNode rootNode, TokenNode tokenNode)
        {
            // Node creation is delegated to CreateTokenNode with the control-panel token callback.
            this.CreateTokenNode(TokenTypes.LaunchControlPanelOperator, this.CreateLaunchControlPanelOperatorToken, rootNode, tokenNode);
        }

        /// <summary>
        /// ログ独自出力オペレータ生成.
        /// </summary>
        /// <param name="rootNode">Root node.</param>
        /// <param name="tokenNode">TokenNode.</param>
        private void CreateLogCustomMessage(ScriptNode rootNode, TokenNode tokenNode)
        {
            this.CreateTokenWithChild(TokenTypes.LogCustomMessageOperator, this.CreateLogCustomMessageOperatorToken, rootNode, tokenNode);
        }

        /// <summary>
        /// 数式生成.
        /// </summary>
        /// <param name="rootNode">Root node.</param>
        /// <param name="tokenNode">TokenNode.</param>
        private void CreateMathExpression(ScriptNode rootNode, TokenNode tokenNode)
        {
            // The table maps each math token type to its script function name, and the lookup
            // below searches it in reverse, by value.
            var dicMath = new Dictionary<TokenTypes, string>
            {
                { TokenTypes.Abs, "Math.abs" },
                { TokenTypes.Acos, "Math.acos" },
                { TokenTypes.Asin, "Math.asin" },
                { TokenTypes.Atan, "Math.atan" },
                { TokenTypes.Atan2, "Math.atan2" },
                { TokenTypes.Ceil, "Math.ceil" },
                { TokenTypes.Cos, "Math.cos" },
                { TokenTypes.Exp, "Math.exp" },
                { TokenTypes.Floor, "Math.floor" },
                { TokenTypes.IEEEremainder, "Math.IEEEremainder" },
                { TokenTypes.Log, "Math.log" },
                { TokenTypes.Max, "Math.max" },
                { TokenTypes.Min, "Math.min" },
                { TokenTypes.Pow, "Math.pow" },
                { TokenTypes.Rint, "Math.rint" },
                { TokenTypes.Round, "Math.round" },
                { TokenTypes.Sin, "Math.sin" },
                { TokenTypes.Sqrt, "Math.sqrt" },
                { TokenTypes.Tan, "Math.tan" },
            };

            // Abs is the fallback token type when rootNode is null, has no children, or names a
            // function not listed in the table.
            var mathType = TokenTypes.Abs;
            if (rootNode != null && rootNode.Children.Count > 0)
            {
                var nodeType = rootNode.Children[0]?.ToString();

                // The table values are distinct, so First returns the one key whose value matched.
                // For example, "Math.pow" gives TokenTypes.Pow.
                if (dicMath.Any(x => x.Value == nodeType))
                {
                    mathType = dicMath.First(x => x.Value == nodeType).Key;
                }
            }

            var node = this.CreateNewTokenNode(mathType, tokenNode);
            tokenNode.AddChild(node);

            var properties = new Dictionary<string, object>
            {
                { "Type", "MathExpression" },
            };

            if (rootNode != null && rootNode.Children.Count > 0)
            {
                // ExpressionType comes from the raw function name, not from the table. An unlisted
                // "Math.hypot" therefore gets token type Abs but ExpressionType "hypot".
                properties["ExpressionType"] = rootNode.Children[0]?.ToString().Replace("Math.", string.Empty);
            }

            // The operands are parsed into child tokens before the connection lookups below read
            // children 0 and 1 as Left and Right.
            this.ParseRootScriptNode(rootNode, node);

            this.SetConnectionNode(properties, "Left", node, 0);
            this.SetConnectionNode(properties, "Right", node, 1);

            this.CreateBlock(node, properties);
        }

        /// <summary>
        /// オペレーション生成.
        /// </summary>
        /// <param name="rootNode">Root node.</param>
        /// <param name="tokenNode">TokenNode.</param>
        private void CreateOperationResult(ScriptNode rootNode, TokenNode tokenNode)
        {
            var node = this.CreateNewTokenNode(TokenTypes.OperationResult, tokenNode);
            tokenNode.AddChild(node);

            var properties = new Dictionary<string, object>
            {
                { "Type", "OperationResult" },
            };

            // The first child is read as a call, and its second ScriptNode child holds the content
            // arguments.
            var method = rootNode.Children.FirstOrDefault();
            if (method != null && method.Children.Count > 1)
            {
                var content = method.Children.OfType<ScriptNode>().ElementAt(1);

                if (content.Children.Count > 1)
                {
                    // Content index 0 is parsed first and becomes child 0, which is later read as
                    // Variable. The invocation parsed next becomes child 1, read as Operation.
                    // Swapping these two parse calls would swap the two connections.
                    this.ParseFromCompoundStatement(content.Children[0] as ScriptNode, node);
                    // The search goes through the descendants of the second content argument and
                    // picks the first node whose runtime type name is InvocationExpressionNode.
                    var invocation = content.Children[1].Descendants(x => x.Children.OfType<ScriptNode>()).FirstOrDefault(x => x.GetType().Name == "InvocationExpressionNode") as ScriptNode;
                    if (invocation != null)
                    {
                        // The invocation is wrapped in a new ExpressionStatementNode that shares
                        // its parser, so it is parsed as a statement by
                        // ParseFromCompoundStatement.
                        var statementNode = new ExpressionStatementNode(new Dictionary<string, object>(), invocation.Parser);
                        statementNode.AddChild(invocation);
                        this.ParseFromCompoundStatement(statementNode, node);
                    }
                }
            }

            this.SetConnectionNode(properties, "Variable", node, 0);
            this.SetConnectionNode(properties, "Operation", node, 1);

            this.CreateBlock(node, properties);
        }

        /// <summary>
        /// PhysicalLedオペレータ生成.
        /// </summary>
        /// <param name="rootNode">Root node.</param>
        /// <param name="tokenNode">TokenNode.</param>
        private void CreatePhysicalLedOperator(ScriptNode rootNode, TokenNode tokenNode)
        {
            // Node creation is delegated to CreateTokenNode with the physical LED token callback.
            this.CreateTokenNode(TokenTypes.PhysicalLedOperator, this.CreatePhysicalLEDOperatorToken, rootNode, tokenNode);
        }

        /// <summary>
        /// 画像表示切替オペレータ生成.
        /// </summary>
        /// <param name="rootNode">Root node.</param>
        /// <param name="tokenNode">TokenNode.</param>
        private void CreatePictureDisplayChange(ScriptNode rootNode, TokenNode tokenNode)
        {
            // Node creation is delegated to CreateTokenNode with the picture-display token
            // callback.
            this.CreateTokenNode(TokenTypes.ChangePictureDisplayOperator, this.CreatePictureDisplayChangeOperatorToken, rootNode, tokenNode);
        }

        /// <summary>
        /// レシピオペレータ生成.
        /// </summary>
        /// <param name="rootNode">Root node.</param>
        /// <param name="tokenNode">TokenNode.</param>
        private void CreateRecipe(ScriptNode rootNode, TokenNode tokenNode)
        {
            var node = this.CreateNewTokenNode(TokenTypes.RecipeOperator, tokenNode);
            tokenNode.AddChild(node);

            var properties = new Dictionary<string, object>
            {
                { "Type", "RecipeOperation" },
            };

            if (rootNode.Children.Count > 0)
            {
                var methed = rootNode.Children.First().As<ScriptNode>();
                // OperationType is the method text after its last dot. For example, a method
                // written as Recipe.Load gives "Load".
                properties["OperationType"] = methed.Children[0].As<ScriptNode>().ToString().Split('.').LastOrDefault() ?? "Create";

                // Index 1 is read directly, so the first child must have at least two children.
                // Content is the first argument's text, or "All" when there is none.
                var arg = methed.Children[1].As<ScriptNode>();
                properties["Content"] = arg.Children?.OfType<ScriptNode>().FirstOrDefault()?.ToString() ?? "All";
            }

            this.CreateBlock(node, properties);
        }
    }
}
