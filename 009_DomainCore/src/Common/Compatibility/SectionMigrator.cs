/*
 * Turns one legacy section, held as nested string-keyed dictionaries, into a ScriptSection of
 * script blocks with bindings and two-way connections. Migrate reads the optional "Trigger" entry
 * first and then each child under "Actions"/"Children", linking each new block to the previous one
 * through its "Actions" property. Compound statements go through a C#-style parse and a token tree
 * before they become blocks. Blocks made by CreateBlock get a fresh Guid and a rising z-index and
 * are recorded in the section and in a Guid lookup. Only after all blocks exist does Migrate turn
 * Guid-valued block properties into pairs of ScriptBlockConnection entries, so creation must
 * finish before the connection pass. SetObjectBinding merges legacy binding data with shared panel
 * binding data and keeps only bindings that pass IsValidBinding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem;
using Domain.Core.Common.Compatibility.Legacy;
using Domain.Core.Common.Compatibility.VersionMigration._3_4;
using Domain.Core.Intellisense;
using Domain.Core.Intellisense.Internals;
using Domain.Core.PropertySystem;
using Domain.Core.Scripting;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace Domain.Core.Common.Compatibility
{
    /// <summary>
    /// Holds the migration state of one section (the output section, a Guid lookup of created
    /// blocks and a z-index counter) and hands itself to the action and trigger migrators it
    /// creates.
    /// </summary>
    internal class SectionMigrator : ISectionMigrator
    {
        /// <summary>
        /// Every block made by CreateBlock, keyed by UniqueId; the final connection pass resolves
        /// Guid-valued properties against it, so a Guid that is not a key here yields no
        /// connection.
        /// </summary>
        private readonly IDictionary<Guid, ScriptBlock> _allBlocks = new Dictionary<Guid, ScriptBlock>();
        private readonly IPropertyObjectFactory _propertyObjectFactory;
        /// <summary>
        /// Panel binding data by object name; FillBindingSourceInfo reads the "Value" dictionary of
        /// the first entry of a list and may write into it, so later bindings that reach the same
        /// entry see those changes.
        /// </summary>
        private readonly IDictionary<string, IList<object>> _panelBindingDictionaryByObjectName;
        private readonly ScriptSection _section;
        private readonly IDictionary<string, object> _sectionDictionary;

        /// <summary>
        /// Last z-index handed out by CreateBlock; it starts at 0, so the first block gets 1, the
        /// second 2, and so on in creation order.
        /// </summary>
        private int _zIndex;

        public ActionMigrator ActionMigrator { get; }

        internal TriggerMigrator TriggerMigrator { get; }

        /// <inheritdoc />
        public MigrationContext MigrationContext { get; }

        /// <summary>
        /// The screen.
        /// </summary>
        public PropertyObject Screen { get; }

        /// <summary>
        /// Gets the binding parser.
        /// </summary>
        public LegacyBindingParser BindingParser { get; }

        /// <summary>
        /// Gets or sets a value indicating whether regenerate the binding, action from text script.
        /// </summary>
        public bool RegenerateFromTextScript
        {
            get;
            set;
        }

        /// <inheritdoc />
        public int SectionId { get; }

        /// <param name="sectionId">Root section id.</param>
        /// <param name="sectionDictionary">Root section dictionary.</param>
        /// <param name="propertyObjectFactory">Scripting property object factory.</param>
        /// <param name="screen">The screen.</param>
        /// <param name="panelBindingsByObjectName">The panel bindings dictionary by object name.</param>
        /// <param name="migrationContext">The migration context.</param>
        public SectionMigrator(int sectionId, IDictionary<string, object> sectionDictionary, IPropertyObjectFactory propertyObjectFactory, PropertyObject screen, IDictionary<string, IList<object>> panelBindingsByObjectName, MigrationContext migrationContext)
        {
            this.SectionId = sectionId;
            // Each migrator builds its own new section with its own Guid; CreateBlock adds blocks
            // to it.
            this._section = new ScriptSection { UniqueId = Guid.NewGuid() };

            this._sectionDictionary = sectionDictionary;
            this._propertyObjectFactory = propertyObjectFactory;
            this.Screen = screen;
            this._panelBindingDictionaryByObjectName = panelBindingsByObjectName;
            this.MigrationContext = migrationContext;

            // Both migrators receive this instance, after the section, screen and context are set
            // and before BindingParser is.
            this.ActionMigrator = new ActionMigrator(this);
            this.TriggerMigrator = new TriggerMigrator(this);
            this.BindingParser = new LegacyBindingParser(this.MigrationContext, screen);
        }

        /// <inheritdoc ref="IScriptBlockFactory.CreateBlock"/>
        public ScriptBlock CreateBlock(ScriptBlockType type, string subType)
        {
            ScriptBlock block = this._propertyObjectFactory.CreateScriptObject(type, subType);
            block.UniqueId = Guid.NewGuid();
            // Pre-increment: with _zIndex at 3 the new block gets 4 and the counter stays at 4, so
            // numbers rise in creation order.
            block.ZIndex = ++this._zIndex;
            this._section.Add(block);
            // Dictionary.Add throws on a repeated key; the id was just set to a new Guid, so each
            // block is stored once.
            this._allBlocks.Add(block.UniqueId, block);
            return block;
        }

        /// <param name="block">The block to set the binding.</param>
        /// <param name="targetPropertyName">Target property which is bounded by this block.</param>
        /// <param name="bindingType">The binding type.</param>
        /// <param name="bindingDictionary">The legacy binding data dictionary.</param>
        public void SetObjectBinding(ScriptBlock block, string targetPropertyName, BindingType bindingType, IDictionary<string, object> bindingDictionary)
        {
            // The binding targets the block itself: ObjectId is the block id and PropertyFullName
            // the property it sets, while parent and screen ids fall back to the global script id
            // when there is no screen.
            BindingEntity binding = new BindingEntity
            {
                Id = Guid.NewGuid(),
                ParentIds = this.Screen?.UniqueId.ToString() ?? ScriptBlockHelper.GlobalScriptId.ToString(),
                ScreenId = this.Screen?.UniqueId ?? ScriptBlockHelper.GlobalScriptId,
                ObjectType = ObjectType.Block,
                BindingMode = BindingMode.PropertyValue,
                BindingType = bindingType,
                SubType = block.SubType,
                ObjectFullName = block.SubType,
                ObjectId = block.UniqueId,
                PropertyFullName = targetPropertyName,
            };

            // Validation below reads BindingText and BindingSources, neither of which the
            // initializer sets, so this call must come first.
            this.FillBindingSourceInfo(binding, bindingDictionary);

            // A binding that fails the check is dropped quietly; nothing is added to the context
            // and no error is raised.
            if (IsValidBinding(binding))
            {
                this.MigrationContext.AddBinding(binding);
            }
        }

        internal static bool IsValidBinding(BindingEntity binding)
        {
            if (string.IsNullOrEmpty(binding.BindingText))
            {
                return false;
            }

            if (string.IsNullOrEmpty(binding.BindingText.Trim('.', ' ')))
            {
                return false;
            }

            var parts = binding.BindingText.Split('.');
            if (parts.Length == 1 && parts[0].StartsWith("@", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            return binding.BindingSources.All(x => !string.IsNullOrEmpty(x.ObjectFullName));
        }

        /// <summary>
        /// Perform migration of the script merge.
        /// </summary>
        /// <returns>A list of <see cref="ScriptBlock"/>.</returns>
        public ScriptSection Migrate()
        {
            // lastBlock is the tail of the chain: each new block's id is written into the tail's
            // "Actions" property, and the new block then becomes the tail.
            ScriptBlock? lastBlock = null;
            // Counts the trigger plus each trigger connection whose property holds a value; with
            // two filled connections it becomes 3, and that number is passed to the compound
            // statement handler.
            var triggerNodeCount = 1;

            // Deal with trigger migration.
            if (this._sectionDictionary.TryGetValue("Trigger", out object triggerData))
            {
                if (triggerData is IDictionary<string, object> triggerDictionary)
                {
                    // CreateTrigger also builds the trigger's connected blocks and reports the
                    // connections as pairs whose second item is a property name on the trigger
                    // block.
                    lastBlock = this.CreateTrigger(triggerDictionary, out var connections);

                    // Handle sub block.
                    connections.Where(x => lastBlock.GetValue(x.Item2).NotNull()).ForEach(item => triggerNodeCount++);
                }
            }

            // Actions
            if (this._sectionDictionary.TryGetValue("Actions", out object actionData))
            {
                // Only a dictionary with a list under "Children" is read; any other shape adds no
                // action blocks, and list items that are not dictionaries are skipped.
                if (actionData is IDictionary<string, object> actionRoot && actionRoot.TryGetValue("Children", out var children))
                {
                    if (children is IList<object> actions)
                    {
                        actions.OfType<IDictionary<string, object>>().ForEach(actionDictionary =>
                        {
                            // The type test is ordinal, so "compoundstatements" in another letter
                            // case goes down the plain action path.
                            if (actionDictionary.TryGetValue("Type", out var value) && value.NotNull() &&
                                value.ToString().Equals("CompoundStatements", StringComparison.Ordinal))
                            {
                                // triggerNodeCount is the same for every compound statement in the
                                // list; earlier actions do not change it.
                                var childBlocks = this.ParseCompoundStatements(actionDictionary, triggerNodeCount);

                                // Set the chain
                                childBlocks.ForEach(b =>
                                {
                                    // Set the chain
                                    lastBlock?.SetValue("Actions", b.UniqueId);
                                    lastBlock = b;
                                });
                            }
                            else
                            {
                                // CreateActionBlock also hands the action's reported connections
                                // to ActionMigrator.CreateConnectionBlocks before returning the
                                // block.
                                var actionBlock = this.CreateActionBlock(actionDictionary);

                                // An action that gives no block is skipped; the chain goes on
                                // from the last block.
                                if (actionBlock == null)
                                {
                                    return;
                                }

                                // Set the chain
                                lastBlock?.SetValue("Actions", actionBlock.UniqueId);
                                lastBlock = actionBlock;
                            }
                        });
                    }
                }
            }

            // Runs after all blocks exist, because a Guid property becomes a connection only when
            // its target is already in _allBlocks; the chaining above has written such Guids into
            // "Actions" properties.
            this._allBlocks.ForEach(x => this.CreateConnectionFromProperties(x.Value));
            return this._section;
        }

        /// <summary>
        /// Each block-typed property of block1 that holds the Guid of a known block becomes a
        /// connection; values that are not Guids, or that point to unknown ids, are left as they
        /// are.
        /// </summary>
        private void CreateConnectionFromProperties(ScriptBlock block1)
        {
            var blockConnectionProperties = EnumerateBlockConnectionProperties(block1);

            // Create connections for block properties
            foreach (ISingleValueProperty blockConnectionProperty in blockConnectionProperties)
            {
                if (blockConnectionProperty.GetValue() is Guid g && this._allBlocks.TryGetValue(g, out var block2))
                {
                    this.AddConnectionFromProperty(block1, block2, blockConnectionProperty);
                }
            }
        }

        /// <summary>
        /// Leaf properties typed "ScriptBlock", "AttachedActionScriptBlock" or
        /// "AttachedScriptBlock" are the only ones treated as pointers to another block.
        /// </summary>
        private static IEnumerable<ISingleValueProperty> EnumerateBlockConnectionProperties(PropertyObject block)
        {
            return block.EnumerateLeafProperties()
                .OfType<ISingleValueProperty>()
                .Where(p => IsBlockConnectionProperty(p.Type));
        }

        /// <summary>
        /// Writes block2's id back into the property, then records the link on both blocks with
        /// matching connection point indices and an optional part name.
        /// </summary>
        private void AddConnectionFromProperty(ScriptBlock block1, ScriptBlock block2, IProperty property)
        {
            block1.SetValue(property.FullName, block2.UniqueId);

            int block1ConnectionPointIndex, block2ConnectionPointIndex;
            string partName;
            // A plain ScriptBlock property links point 0 to point 0 and uses the property name as
            // its part. The attached kinds look up block1's first Outer point among its default
            // points, or its first Inner point in the named part's points, and throw when no such
            // point exists.
            switch (property.Type)
            {
                case "ScriptBlock":
                    partName = property.Name;
                    block1ConnectionPointIndex = block2ConnectionPointIndex = 0;
                    break;

                case "AttachedScriptBlock":
                    block1ConnectionPointIndex = this.GetPointIndex(block1, null!, ConnectionPointPosition.Outer);
                    if (block1ConnectionPointIndex < 0)
                    {
                        throw new InvalidOperationException("UnexpectedConnectionError");
                    }

                    block2ConnectionPointIndex = 0;
                    partName = null!;
                    break;

                case "AttachedActionScriptBlock":
                    // A part name the block type does not know becomes null, so the Inner point is
                    // then looked up among the block's default points.
                    partName = ScriptBlockConnectionHelper.IsKnownPart(block1.ScriptObjectType, block1.ScriptTypeName, property.Name) ? property.Name : null!;
                    block1ConnectionPointIndex = this.GetPointIndex(block1, partName, ConnectionPointPosition.Inner);
                    if (block1ConnectionPointIndex < 0)
                    {
                        throw new InvalidOperationException("UnexpectedConnectionError");
                    }

                    block2ConnectionPointIndex = 0;
                    break;

                default:
                    // The filter in EnumerateBlockConnectionProperties admits only the three types
                    // above, so this is reached only when the method is called with another
                    // property type.
                    throw new InvalidOperationException("UnexpectedConnectionError");
            }

            // block1 gets the forward link and block2 the mirror, with the two indices swapped and
            // partName moved from the fourth argument to the fifth, so each side holds the other's
            // id.
            block1.Connections.Add(new ScriptBlockConnection(block2.UniqueId, block1ConnectionPointIndex, block2ConnectionPointIndex, partName, null));
            block2.Connections.Add(new ScriptBlockConnection(block1.UniqueId, block2ConnectionPointIndex, block1ConnectionPointIndex, null, partName));
        }

        /// <summary>
        /// Index of the first point with the given position in the part's point collection; a
        /// negative result means there is no such point, and the callers throw on it.
        /// </summary>
        private int GetPointIndex(ScriptBlock source, string? partName, ConnectionPointPosition position = ConnectionPointPosition.Inner) =>
            this.GetPointsFromPartName(source, partName).IndexOf(p => p.Position == position);

        private ConnectionPointCollection GetPointsFromPartName(ScriptBlock source, string? partName)
        {
            if (!string.IsNullOrEmpty(partName))
            {
                return ScriptBlockConnectionHelper.GetConnectionPoints(source.ScriptObjectType, source.ScriptTypeName, partName);
            }

            // With no part name, the block's definition is fetched from the script definition
            // store through the context's service provider. Its own connection points are used
            // unless it has none, in which case the helper is asked with the empty part name.
            var scriptBlockDefinition = this.MigrationContext.ServiceDependencies.ServiceProvider.GetService<IScriptServiceDependencies>().DefinitionStore.GetScriptDefinition(source.ScriptObjectType, source.ScriptTypeName);

            // If no connection part provided, get default one:
            return scriptBlockDefinition.ConnectionPoints.Count == 0 ? ScriptBlockConnectionHelper.GetConnectionPoints(source.ScriptObjectType, source.ScriptTypeName, partName) : scriptBlockDefinition.ConnectionPoints;
        }

        private static bool IsBlockConnectionProperty(string propertyType) =>
            "ScriptBlock".Equals(propertyType, StringComparison.Ordinal)
            || "AttachedActionScriptBlock".Equals(propertyType, StringComparison.Ordinal)
            || "AttachedScriptBlock".Equals(propertyType, StringComparison.Ordinal);

        /// <summary>
        /// Parses one compound-statement entry into a token tree under a placeholder root tied to
        /// SectionId, then yields the token block of each top-level node, setting that node's links
        /// as it is enumerated.
        /// </summary>
        private IEnumerable<ScriptBlock> ParseCompoundStatements(IDictionary<string, object> triggerTargetDictionary, int triggerNodeCount)
        {
            var body = CreateCompoundStatementNode(triggerTargetDictionary);
            var nodeStack = new TokenNode(TokenTypes.PlaceHolder, null, this.SectionId);
            var parser = new CompoundStatementsHandler(this, this.SectionId, triggerNodeCount, this.MigrationContext);
            parser.ParseFromCompoundStatement(body, nodeStack);

            // This counter is separate from _zIndex and starts at 1, so the first numbered token
            // gets 2; these values replace any z-index the blocks already had.
            int zIndex = 1;
            return nodeStack.Children.Select(x =>
            {
                SetCompoundNodeConnections(x, ref zIndex);
                return x.Token;
            });
        }

        /// <summary>
        /// Builds a ScriptNode from the "Statements" dictionary and renders it to text. Unless that
        /// text contains "[undefined]", it parses the text again and returns the tree built from
        /// the text; without a "Statements" entry it returns null.
        /// </summary>
        private static ScriptNode CreateCompoundStatementNode(IDictionary<string, object> data)
        {
            ScriptNode? body = null;

            var parser = new BlockExpressionParser();
            if (data.TryGetValue("Statements", out var statementsData))
            {
                body = parser.Parse(statementsData as IDictionary<string, object>);
                // An IntermediateNode is rendered by joining the text of its ScriptNode children,
                // with null children adding nothing; any other node uses its own ToString.
                var scriptText = body is IntermediateNode intermediateNode
                    ? intermediateNode.Children.OfType<ScriptNode>().Aggregate(string.Empty, (accum, x) => accum + x?.ToString())
                    : body.ToString();
                if (!scriptText.Contains("[undefined]"))
                {
                    body = parser.Parse(scriptText, out _);
                }
            }

            return body;
        }

        /// <summary>
        /// Walks the token tree depth-first, numbering z-indices in visit order and writing each
        /// child's block id into the parent block's property named by Connections[i].Item2. Child i
        /// pairs with connection i, and children past the connection count get no link.
        /// </summary>
        private static void SetCompoundNodeConnections(TokenNode node, ref int zIndex)
        {
            if (node.Type == TokenTypes.If || node.Type == TokenTypes.IfElse || node.Type == TokenTypes.IfDo || node.Type == TokenTypes.IfElseStatements)
            {
                // Special logic for IF, ELSE.
                if (node.Children.Count > 0 && node.Children.First().Children.Count == 0)
                {
                    // Dropping the empty first child of an if-type node moves the next child to
                    // index 0, where it pairs with the first connection.
                    node.Children.RemoveAt(0);
                }
            }

            if (node.Token != null)
            {
                // Pre-increment: in a walk started with zIndex 1, the first node gets 2. For a
                // plain child, this replaces the number its parent's loop gave it just before the
                // recursive call.
                node.Token.ZIndex = ++zIndex;
            }

            for (var i = 0; i < node.Children.Count; i++)
            {
                ScriptBlock? child = node.Children[i].Token;
                // For placeholder and if-type children that have children, the first grandchild's
                // block is numbered and linked in place of the child's own token.
                var isPlaceHolder = node.Children[i].Type == TokenTypes.PlaceHolder ||
                                    node.Children[i].Type == TokenTypes.If ||
                                    node.Children[i].Type == TokenTypes.IfElse ||
                                    node.Children[i].Type == TokenTypes.IfDo ||
                                    node.Children[i].Type == TokenTypes.IfElseStatements;
                // If the child is placeholder, we then need to check its grand children.
                if (isPlaceHolder && node.Children[i].Children.Any())
                {
                    child = node.Children[i].Children.First().Token;
                }

                if (child != null)
                {
                    child.ZIndex = ++zIndex;
                }

                if (i < node.Connections.Count)
                {
                    // The placeholder could be null.
                    if (node.Token != null && child != null)
                    {
                        node.Token.SetValue(node.Connections[i].Item2, child.UniqueId);
                    }
                }

                // zIndex is passed by ref, so numbering keeps rising across the whole tree rather
                // than restarting in each subtree.
                SetCompoundNodeConnections(node.Children[i], ref zIndex);
            }
        }

        /// <summary>
        /// The "Type" value must name a TokenTypes member: Enum.Parse throws on an unknown name,
        /// and the indexer throws when the key is missing. Properties are migrated before
        /// connection blocks are created because the second step uses the connections the first
        /// reports.
        /// </summary>
        private ScriptBlock CreateTrigger(IDictionary<string, object> triggerDictionary, out IList<(string, string)> connections)
        {
            var type = (TokenTypes)Enum.Parse(typeof(TokenTypes), triggerDictionary["Type"].ToString());
            var block = this.GetTriggerBlock(type);

            this.TriggerMigrator.MigrateTriggerProperties(block, triggerDictionary, out connections);
            this.ActionMigrator.CreateConnectionBlocks(block, triggerDictionary, connections);

            return block;
        }

        /// <summary>
        /// There are mapping relationship between binding definitions. 
        /// </summary>
        private ScriptBlock? GetTriggerBlock(TokenTypes type)
        {
            // Each listed trigger token creates one trigger block through CreateBlock. Screen and
            // content status share "ScreenContentStatus", and external and internal low space
            // share "LowSpace"; any other token creates nothing and yields null.
            switch (type)
            {
                case TokenTypes.PhysicalKeyTrigger:
                    return this.CreateBlock(ScriptBlockType.Trigger, "PhysicalKey");
                case TokenTypes.GestureTrigger:
                    return this.CreateBlock(ScriptBlockType.Trigger, "Touch");
                case TokenTypes.RightGestureTrigger:
                    return this.CreateBlock(ScriptBlockType.Trigger, "MouseRightClick");
                case TokenTypes.HoverGestureTrigger:
                    return this.CreateBlock(ScriptBlockType.Trigger, "MouseOver");
                case TokenTypes.PeriodicTrigger:
                    return this.CreateBlock(ScriptBlockType.Trigger, "Periodic");
                case TokenTypes.ScheduleYearlyTrigger:
                    return this.CreateBlock(ScriptBlockType.Trigger, "ScheduleYearly");
                case TokenTypes.ScheduleMonthlyTrigger:
                    return this.CreateBlock(ScriptBlockType.Trigger, "ScheduleMonthly");
                case TokenTypes.ScheduleWeeklyTrigger:
                    return this.CreateBlock(ScriptBlockType.Trigger, "ScheduleWeekly");
                case TokenTypes.ScheduleDailyTrigger:
                    return this.CreateBlock(ScriptBlockType.Trigger, "ScheduleDaily");
                case TokenTypes.ScheduleHourlyTrigger:
                    return this.CreateBlock(ScriptBlockType.Trigger, "ScheduleHourly");
                case TokenTypes.ValueChangeTrigger:
                    return this.CreateBlock(ScriptBlockType.Trigger, "ValueChange");
                case TokenTypes.ConditionTrigger:
                    return this.CreateBlock(ScriptBlockType.Trigger, "Condition");
                case TokenTypes.ScreenStatusTrigger:
                    return this.CreateBlock(ScriptBlockType.Trigger, "ScreenContentStatus");
                case TokenTypes.ContentStatusTrigger:
                    return this.CreateBlock(ScriptBlockType.Trigger, "ScreenContentStatus");
                case TokenTypes.AlarmOccurrenceTrigger:
                    return this.CreateBlock(ScriptBlockType.Trigger, "AlarmOccurrence");
                case TokenTypes.AlarmStatusChangeTrigger:
                    return this.CreateBlock(ScriptBlockType.Trigger, "AlarmStatusChange");
                case TokenTypes.VariableUserInputChangeTrigger:
                    return this.CreateBlock(ScriptBlockType.Trigger, "InputVariableValue");
                case TokenTypes.UserInputTrigger:
                    return this.CreateBlock(ScriptBlockType.Trigger, "UserInput");
                case TokenTypes.KeypadTrigger:
                    return this.CreateBlock(ScriptBlockType.Trigger, "Keypad");
                case TokenTypes.RuntimeApplicationTrigger:
                    return this.CreateBlock(ScriptBlockType.Trigger, "RuntimeApplication");
                case TokenTypes.InactivityTrigger:
                    return this.CreateBlock(ScriptBlockType.Trigger, "Inactivity");
                case TokenTypes.ExternalDeviceLowSpaceTrigger:
                    return this.CreateBlock(ScriptBlockType.Trigger, "LowSpace");
                case TokenTypes.LowSpaceInternalTrigger:
                    return this.CreateBlock(ScriptBlockType.Trigger, "LowSpace");
            }

            return null;
        }

        private void FillBindingSourceInfo(BindingEntity binding, IDictionary<string, object> bindingDictionary)
        {
            // The source data is the legacy dictionary itself, or the "Value" dictionary of the
            // first panel binding named by "ValidationID". "UniqueID" is checked second, so it
            // wins when both names match a panel binding.
            IDictionary<string, object> sourceDataDictionary = bindingDictionary;
            if (bindingDictionary.TryGetValue("ValidationID", out var validationIDValue))
            {
                if (this._panelBindingDictionaryByObjectName.TryGetValue(validationIDValue.ToString(),
                    out var panelBindingList) && panelBindingList.Count > 0)
                {
                    sourceDataDictionary = (panelBindingList.First() as IDictionary<string, object>)[
                        "Value"] as IDictionary<string, object>;
                }
            }

            if (bindingDictionary.TryGetValue("UniqueID", out var uniqueIDValue))
            {
                if (this._panelBindingDictionaryByObjectName.TryGetValue(uniqueIDValue.ToString(),
                    out var panelBindingList) && panelBindingList.Count > 0)
                {
                    sourceDataDictionary = (panelBindingList.First() as IDictionary<string, object>)[
                        "Value"] as IDictionary<string, object>;
                }
            }

            if (sourceDataDictionary != null
                && bindingDictionary.TryGetValue("TargetIsCurrentScreen", out var targetIsCurrentScreen))
            {
                // This writes into the chosen dictionary, which may be shared panel data, so the
                // flag stays there for later bindings that reach the same panel entry.
                sourceDataDictionary["TargetIsCurrentScreen"] = targetIsCurrentScreen;
            }

            if (bindingDictionary.TryGetValue("TargetNode", out var targetNodeValue))
            {
                var targetNode = targetNodeValue as IDictionary<string, object>;
                // TargetNode is copied only when both it and the source data's "Source" entry are
                // dictionaries.
                if (targetNode != null && sourceDataDictionary != null && sourceDataDictionary.TryGetValue("Source", out var result))
                {
                    var sourceDictionary = result as IDictionary<string, object>;
                    if (sourceDictionary != null)
                    {
                        // An existing "TargetNode" entry is replaced, for example when the same
                        // panel binding is used twice.
                        sourceDictionary["TargetNode"] = targetNode;
                    }
                }
            }

            // The parser receives both the chosen source data and the original legacy dictionary,
            // and its result replaces BindingSources.
            binding.BindingSources = this.BindingParser.FillBindingSourceInfo(binding, sourceDataDictionary, bindingDictionary);
        }

        private ScriptBlock CreateActionBlock(IDictionary<string, object> actionDictionary)
        {
            // The connections reported by CreateAction describe which blocks hang off this action;
            // they are passed on to CreateConnectionBlocks below.
            ScriptBlock actionBlock = this.ActionMigrator.CreateAction(actionDictionary, out var connections);

            // The action block could be null
            if (actionBlock != null)
            {
                this.ActionMigrator.CreateConnectionBlocks(actionBlock, actionDictionary, connections);
            }

            return actionBlock;
        }

        /// <summary>
        /// Parses a statement list by wrapping it in a method body, then converts only that body.
        /// For "a = 1;" the text parsed is "void Do(double x) {\n a = 1; }", and the first
        /// BlockSyntax in descendant order is the method body.
        /// </summary>
        private sealed class BlockExpressionParser : ExpressionParser
        {
            // Method declaration is necessary to help the parsing.
            private const string ScriptTemplate = "void Do(double x) {\n @@@ }";

            public override async Task<ScriptNode?> ParseAsync(string script, SyntaxParseOptions syntaxParseOptions = default) => (await this.ParseWithResultAsync(script, syntaxParseOptions).ConfigureAwait(false)).RootNode;

            public override async Task<(ScriptNode? RootNode, SyntaxParseResult? SyntaxParseResult)> ParseWithResultAsync(string script, SyntaxParseOptions syntaxParseOptions = default)
            {
                // Empty input, a missing root and a missing block all give the default node; only
                // the last two also return the parse result.
                if (string.IsNullOrEmpty(script))
                {
                    return (this.CreateDefaultNode(), null);
                }

                script = ScriptTemplate.Replace("@@@", script);
                var syntaxParseResult = await SyntaxParser.ParseTextAsync(script, new SyntaxParseOptions(SyntaxParseMode.Script)).ConfigureAwait(false);
                if (syntaxParseResult.RootNode == null)
                {
                    return (this.CreateDefaultNode(), syntaxParseResult);
                }

                // Only need to parse the statements block
                var body = syntaxParseResult.RootNode.DescendantNodes().OfType<BlockSyntax>().FirstOrDefault();

                // Fail back to default script
                if (body == null)
                {
                    return (this.CreateDefaultNode(), syntaxParseResult);
                }

                return (this.Parse(body), syntaxParseResult);
            }

            /// <summary>
            /// Synchronous twin of ParseWithResultAsync; syntaxParseResult stays null when the
            /// input is empty.
            /// </summary>
            public override ScriptNode Parse(string script, out SyntaxParseResult syntaxParseResult)
            {
                syntaxParseResult = null;
                if (string.IsNullOrEmpty(script))
                {
                    return this.CreateDefaultNode();
                }

                script = ScriptTemplate.Replace("@@@", script);
                syntaxParseResult = SyntaxParser.ParseText(script, new SyntaxParseOptions(SyntaxParseMode.Script));
                if (syntaxParseResult.RootNode == null)
                {
                    return this.CreateDefaultNode();
                }

                // Only need to parse the statements block
                var body = syntaxParseResult.RootNode.DescendantNodes().OfType<BlockSyntax>().FirstOrDefault();

                // Fail back to default script
                if (body == null)
                {
                    return this.CreateDefaultNode();
                }

                return this.Parse(body);
            }
        }
    }
}
