/*
 * Turns either a Roslyn syntax node or a dictionary of stored values into the matching ScriptNode
 * subclass, chosen by a SyntaxKind the caller supplies. A static table, filled once in the type
 * initializer, pairs each supported kind with two creators, one for syntax nodes and one for
 * dictionaries. The two public Create overloads look up the kind and call the matching creator,
 * falling back to EmptyExpressionNode for any kind not in the table. Some dictionary creators may
 * flag a whole new subtree as a legacy compound node, and helpers for syntax identifiers and
 * member accesses read the parent node and "@" prefixes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Domain.Core.Common;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

namespace Domain.Core.BindingSystem
{
    using MemberAccessExpressionSyntax = Microsoft.CodeAnalysis.CSharp.Syntax.MemberAccessExpressionSyntax;
    using Alritra.Enterprise.CircuitFactory.ExpressionTreeParser.SyntaxNodeExpressions;

    /// <summary>
    /// Holds no instance state apart from the lookup table, and every member is static, so callers
    /// go straight through the two Create overloads. Adding a node kind means writing both creators
    /// and registering them in the static constructor; nothing else in the class has to change.
    /// </summary>
    internal static class ScriptNodeFactory
    {
        /// <summary>
        /// Maps a SyntaxKind to a pair of creators: Item1 builds a node from a Roslyn SyntaxNode
        /// and Item2 builds one from a string-keyed dictionary, and both take the parser as their
        /// second argument. Only the static constructor writes to it, so every later lookup is a
        /// read, and a Dictionary tolerates many concurrent readers as long as no writer runs
        /// alongside them.
        /// </summary>
        private static readonly IDictionary<SyntaxKind, Tuple<Func<SyntaxNode, IExpressionParser, ScriptNode>, Func<IDictionary<string, object>, IExpressionParser, ScriptNode>>> CreateScriptNodeFuncDictionary;

        /// <summary>
        /// Runs once, before the first use of any member, so the table is complete before either
        /// Create overload can look anything up. Dictionary.Add throws on a repeated key, so
        /// registering the same SyntaxKind twice would fail inside the type initializer and leave
        /// the whole class unusable for the rest of the process.
        /// </summary>
        static ScriptNodeFactory()
        {
            // Lookups are by exact enum value, so a related kind such as
            // PointerMemberAccessExpression is not covered by the SimpleMemberAccessExpression
            // entry and falls through to the fallback.
            CreateScriptNodeFuncDictionary = new Dictionary<SyntaxKind, Tuple<Func<SyntaxNode, IExpressionParser, ScriptNode>, Func<IDictionary<string, object>, IExpressionParser, ScriptNode>>>();
            // The generic arguments of Tuple.Create are spelled out on every line because a bare
            // method group has no type that C# can infer, so without them these calls would not
            // compile. Control-flow statements come first: if, else, for and while.
            CreateScriptNodeFuncDictionary.Add(SyntaxKind.IfStatement, Tuple.Create<Func<SyntaxNode, IExpressionParser, ScriptNode>, Func<IDictionary<string, object>, IExpressionParser, ScriptNode>>(CreateIfStatementFromSyntaxNode, CreateIfStatementFromDictionary));
            CreateScriptNodeFuncDictionary.Add(SyntaxKind.ElseClause, Tuple.Create<Func<SyntaxNode, IExpressionParser, ScriptNode>, Func<IDictionary<string, object>, IExpressionParser, ScriptNode>>(CreateElseClauseFromSyntaxNode, CreateElseClauseFromDictionary));
            CreateScriptNodeFuncDictionary.Add(SyntaxKind.ForStatement, Tuple.Create<Func<SyntaxNode, IExpressionParser, ScriptNode>, Func<IDictionary<string, object>, IExpressionParser, ScriptNode>>(CreateForStatementFromSyntaxNode, CreateForStatementFromDictionary));
            CreateScriptNodeFuncDictionary.Add(SyntaxKind.WhileStatement, Tuple.Create<Func<SyntaxNode, IExpressionParser, ScriptNode>, Func<IDictionary<string, object>, IExpressionParser, ScriptNode>>(CreateWhileStatementFromSyntaxNode, CreateWhileStatementFromDictionary));

            // Statement bodies and the chain a local declaration breaks into: the whole statement,
            // its variable declaration, each declarator and the initializer clause, each mapped to
            // its own node type.
            CreateScriptNodeFuncDictionary.Add(SyntaxKind.ExpressionStatement, Tuple.Create<Func<SyntaxNode, IExpressionParser, ScriptNode>, Func<IDictionary<string, object>, IExpressionParser, ScriptNode>>(CreateExpressionStatementFromSyntaxNode, CreateExpressionStatementFromDictionary));
            CreateScriptNodeFuncDictionary.Add(SyntaxKind.Block, Tuple.Create<Func<SyntaxNode, IExpressionParser, ScriptNode>, Func<IDictionary<string, object>, IExpressionParser, ScriptNode>>(CreateBlockFromSyntaxNode, CreateBlockFromDictionary));
            CreateScriptNodeFuncDictionary.Add(SyntaxKind.LocalDeclarationStatement, Tuple.Create<Func<SyntaxNode, IExpressionParser, ScriptNode>, Func<IDictionary<string, object>, IExpressionParser, ScriptNode>>(CreateLocalDeclarationStatementFromSyntaxNode, CreateLocalDeclarationStatementFromDictionary));
            CreateScriptNodeFuncDictionary.Add(SyntaxKind.VariableDeclaration, Tuple.Create<Func<SyntaxNode, IExpressionParser, ScriptNode>, Func<IDictionary<string, object>, IExpressionParser, ScriptNode>>(CreateVariableDeclarationFromSyntaxNode, CreateVariableDeclarationFromDictionary));
            CreateScriptNodeFuncDictionary.Add(SyntaxKind.VariableDeclarator, Tuple.Create<Func<SyntaxNode, IExpressionParser, ScriptNode>, Func<IDictionary<string, object>, IExpressionParser, ScriptNode>>(CreateVariableDeclaratorFromSyntaxNode, CreateVariableDeclaratorFromDictionary));
            CreateScriptNodeFuncDictionary.Add(SyntaxKind.EqualsValueClause, Tuple.Create<Func<SyntaxNode, IExpressionParser, ScriptNode>, Func<IDictionary<string, object>, IExpressionParser, ScriptNode>>(CreateEqualsValueClauseFromSyntaxNode, CreateEqualsValueClauseFromDictionary));


            // Unary operators. The prefix and postfix forms of ++ and -- are distinct SyntaxKind
            // values, so each needs its own entry.
            CreateScriptNodeFuncDictionary.Add(SyntaxKind.UnaryMinusExpression, Tuple.Create<Func<SyntaxNode, IExpressionParser, ScriptNode>, Func<IDictionary<string, object>, IExpressionParser, ScriptNode>>(CreateUnaryMinusExpressionFromSyntaxNode, CreateUnaryMinusExpressionFromDictionary));
            CreateScriptNodeFuncDictionary.Add(SyntaxKind.UnaryPlusExpression, Tuple.Create<Func<SyntaxNode, IExpressionParser, ScriptNode>, Func<IDictionary<string, object>, IExpressionParser, ScriptNode>>(CreateUnaryPlusExpressionFromSyntaxNode, CreateUnaryPlusExpressionFromDictionary));
            CreateScriptNodeFuncDictionary.Add(SyntaxKind.PostIncrementExpression, Tuple.Create<Func<SyntaxNode, IExpressionParser, ScriptNode>, Func<IDictionary<string, object>, IExpressionParser, ScriptNode>>(CreatePostIncrementExpressionFromSyntaxNode, CreatePostIncrementExpressionFromDictionary));
            CreateScriptNodeFuncDictionary.Add(SyntaxKind.PostDecrementExpression, Tuple.Create<Func<SyntaxNode, IExpressionParser, ScriptNode>, Func<IDictionary<string, object>, IExpressionParser, ScriptNode>>(CreatePostDecrementExpressionFromSyntaxNode, CreatePostDecrementExpressionFromDictionary));
            CreateScriptNodeFuncDictionary.Add(SyntaxKind.PreIncrementExpression, Tuple.Create<Func<SyntaxNode, IExpressionParser, ScriptNode>, Func<IDictionary<string, object>, IExpressionParser, ScriptNode>>(CreatePreIncrementExpressionFromSyntaxNode, CreatePreIncrementExpressionFromDictionary));
            CreateScriptNodeFuncDictionary.Add(SyntaxKind.PreDecrementExpression, Tuple.Create<Func<SyntaxNode, IExpressionParser, ScriptNode>, Func<IDictionary<string, object>, IExpressionParser, ScriptNode>>(CreatePreDecrementExpressionFromSyntaxNode, CreatePreDecrementExpressionFromDictionary));
            // Element access is registered together with its bracketed argument list and the
            // single argument, since each of these Roslyn nodes arrives here under its own kind.
            // The Argument entry serves ordinary argument lists as well.
            CreateScriptNodeFuncDictionary.Add(SyntaxKind.ElementAccessExpression, Tuple.Create<Func<SyntaxNode, IExpressionParser, ScriptNode>, Func<IDictionary<string, object>, IExpressionParser, ScriptNode>>(CreateElementAccessExpressionFromSyntaxNode, CreateElementAccessExpressionFromDictionary));
            CreateScriptNodeFuncDictionary.Add(SyntaxKind.BracketedArgumentList, Tuple.Create<Func<SyntaxNode, IExpressionParser, ScriptNode>, Func<IDictionary<string, object>, IExpressionParser, ScriptNode>>(CreateBracketedArgumentListFromSyntaxNode, CreateBracketedArgumentListFromDictionary));
            CreateScriptNodeFuncDictionary.Add(SyntaxKind.Argument, Tuple.Create<Func<SyntaxNode, IExpressionParser, ScriptNode>, Func<IDictionary<string, object>, IExpressionParser, ScriptNode>>(CreateArgumentFromSyntaxNode, CreateArgumentFromDictionary));
            CreateScriptNodeFuncDictionary.Add(SyntaxKind.ParenthesizedExpression, Tuple.Create<Func<SyntaxNode, IExpressionParser, ScriptNode>, Func<IDictionary<string, object>, IExpressionParser, ScriptNode>>(CreateParenthesizedExpressionFromSyntaxNode, CreateParenthesizedExpressionFromDictionary));
            // An invocation and its parenthesised ArgumentList are separate entries, so the
            // callee, the list and each argument are built by separate lookups.
            CreateScriptNodeFuncDictionary.Add(SyntaxKind.InvocationExpression, Tuple.Create<Func<SyntaxNode, IExpressionParser, ScriptNode>, Func<IDictionary<string, object>, IExpressionParser, ScriptNode>>(CreateInvocationExpressionFromSyntaxNode, CreateInvocationExpressionFromDictionary));
            CreateScriptNodeFuncDictionary.Add(SyntaxKind.ArgumentList, Tuple.Create<Func<SyntaxNode, IExpressionParser, ScriptNode>, Func<IDictionary<string, object>, IExpressionParser, ScriptNode>>(CreateArgumentListFromSyntaxNode, CreateArgumentListFromDictionary));
            CreateScriptNodeFuncDictionary.Add(SyntaxKind.CastExpression, Tuple.Create<Func<SyntaxNode, IExpressionParser, ScriptNode>, Func<IDictionary<string, object>, IExpressionParser, ScriptNode>>(CreateCastExpressionFromSyntaxNode, CreateCastExpressionFromDictionary));
            // This is the only entry whose syntax creator is declared with a narrower return type.
            // C# still accepts it for a Func returning ScriptNode because method group conversion
            // allows a covariant reference-type return.
            CreateScriptNodeFuncDictionary.Add(SyntaxKind.SimpleMemberAccessExpression, Tuple.Create<Func<SyntaxNode, IExpressionParser, ScriptNode>, Func<IDictionary<string, object>, IExpressionParser, ScriptNode>>(CreateSimpleMemberAccessExpressionFromSyntaxNode, CreateSimpleMemberAccessExpressionFromDictionary));
            // Binary arithmetic, bitwise, comparison, logical and shift operators follow. Roslyn
            // gives each operator its own SyntaxKind rather than one binary kind with an operator
            // field, so each needs a separate registration.
            CreateScriptNodeFuncDictionary.Add(SyntaxKind.AddExpression, Tuple.Create<Func<SyntaxNode, IExpressionParser, ScriptNode>, Func<IDictionary<string, object>, IExpressionParser, ScriptNode>>(CreateAddExpressionFromSyntaxNode, CreateAddExpressionFromDictionary));
            CreateScriptNodeFuncDictionary.Add(SyntaxKind.SubtractExpression, Tuple.Create<Func<SyntaxNode, IExpressionParser, ScriptNode>, Func<IDictionary<string, object>, IExpressionParser, ScriptNode>>(CreateSubtractExpressionFromSyntaxNode, CreateSubtractExpressionFromDictionary));
            CreateScriptNodeFuncDictionary.Add(SyntaxKind.MultiplyExpression, Tuple.Create<Func<SyntaxNode, IExpressionParser, ScriptNode>, Func<IDictionary<string, object>, IExpressionParser, ScriptNode>>(CreateMultiplyExpressionFromSyntaxNode, CreateMultiplyExpressionFromDictionary));
            CreateScriptNodeFuncDictionary.Add(SyntaxKind.DivideExpression, Tuple.Create<Func<SyntaxNode, IExpressionParser, ScriptNode>, Func<IDictionary<string, object>, IExpressionParser, ScriptNode>>(CreateDivideExpressionFromSyntaxNode, CreateDivideExpressionFromDictionary));
            CreateScriptNodeFuncDictionary.Add(SyntaxKind.ModuloExpression, Tuple.Create<Func<SyntaxNode, IExpressionParser, ScriptNode>, Func<IDictionary<string, object>, IExpressionParser, ScriptNode>>(CreateModuloExpressionFromSyntaxNode, CreateModuloExpressionFromDictionary));
            CreateScriptNodeFuncDictionary.Add(SyntaxKind.ExclusiveOrExpression, Tuple.Create<Func<SyntaxNode, IExpressionParser, ScriptNode>, Func<IDictionary<string, object>, IExpressionParser, ScriptNode>>(CreateExclusiveOrExpressionFromSyntaxNode, CreateExclusiveOrExpressionFromDictionary));
            CreateScriptNodeFuncDictionary.Add(SyntaxKind.BitwiseAndExpression, Tuple.Create<Func<SyntaxNode, IExpressionParser, ScriptNode>, Func<IDictionary<string, object>, IExpressionParser, ScriptNode>>(CreateBitwiseAndExpressionFromSyntaxNode, CreateBitwiseAndExpressionFromDictionary));
            CreateScriptNodeFuncDictionary.Add(SyntaxKind.BitwiseOrExpression, Tuple.Create<Func<SyntaxNode, IExpressionParser, ScriptNode>, Func<IDictionary<string, object>, IExpressionParser, ScriptNode>>(CreateBitwiseOrExpressionFromSyntaxNode, CreateBitwiseOrExpressionFromDictionary));
            CreateScriptNodeFuncDictionary.Add(SyntaxKind.BitwiseNotExpression, Tuple.Create<Func<SyntaxNode, IExpressionParser, ScriptNode>, Func<IDictionary<string, object>, IExpressionParser, ScriptNode>>(CreateBitwiseNotExpressionFromSyntaxNode, CreateBitwiseNotExpressionFromDictionary));
            CreateScriptNodeFuncDictionary.Add(SyntaxKind.GreaterThanExpression, Tuple.Create<Func<SyntaxNode, IExpressionParser, ScriptNode>, Func<IDictionary<string, object>, IExpressionParser, ScriptNode>>(CreateGreaterThanExpressionFromSyntaxNode, CreateGreaterThanExpressionFromDictionary));
            CreateScriptNodeFuncDictionary.Add(SyntaxKind.GreaterThanOrEqualExpression, Tuple.Create<Func<SyntaxNode, IExpressionParser, ScriptNode>, Func<IDictionary<string, object>, IExpressionParser, ScriptNode>>(CreateGreaterThanOrEqualExpressionFromSyntaxNode, CreateGreaterThanOrEqualExpressionFromDictionary));
            CreateScriptNodeFuncDictionary.Add(SyntaxKind.LessThanExpression, Tuple.Create<Func<SyntaxNode, IExpressionParser, ScriptNode>, Func<IDictionary<string, object>, IExpressionParser, ScriptNode>>(CreateLessThanExpressionFromSyntaxNode, CreateLessThanExpressionFromDictionary));
            CreateScriptNodeFuncDictionary.Add(SyntaxKind.LessThanOrEqualExpression, Tuple.Create<Func<SyntaxNode, IExpressionParser, ScriptNode>, Func<IDictionary<string, object>, IExpressionParser, ScriptNode>>(CreateLessThanOrEqualExpressionFromSyntaxNode, CreateLessThanOrEqualExpressionFromDictionary));
            CreateScriptNodeFuncDictionary.Add(SyntaxKind.EqualsExpression, Tuple.Create<Func<SyntaxNode, IExpressionParser, ScriptNode>, Func<IDictionary<string, object>, IExpressionParser, ScriptNode>>(CreateEqualsExpressionFromSyntaxNode, CreateEqualsExpressionFromDictionary));
            CreateScriptNodeFuncDictionary.Add(SyntaxKind.NotEqualsExpression, Tuple.Create<Func<SyntaxNode, IExpressionParser, ScriptNode>, Func<IDictionary<string, object>, IExpressionParser, ScriptNode>>(CreateNotEqualsExpressionFromSyntaxNode, CreateNotEqualsExpressionFromDictionary));
            CreateScriptNodeFuncDictionary.Add(SyntaxKind.LogicalAndExpression, Tuple.Create<Func<SyntaxNode, IExpressionParser, ScriptNode>, Func<IDictionary<string, object>, IExpressionParser, ScriptNode>>(CreateLogicalAndExpressionFromSyntaxNode, CreateLogicalAndExpressionFromDictionary));
            CreateScriptNodeFuncDictionary.Add(SyntaxKind.LogicalOrExpression, Tuple.Create<Func<SyntaxNode, IExpressionParser, ScriptNode>, Func<IDictionary<string, object>, IExpressionParser, ScriptNode>>(CreateLogicalOrExpressionFromSyntaxNode, CreateLogicalOrExpressionFromDictionary));
            CreateScriptNodeFuncDictionary.Add(SyntaxKind.LogicalNotExpression, Tuple.Create<Func<SyntaxNode, IExpressionParser, ScriptNode>, Func<IDictionary<string, object>, IExpressionParser, ScriptNode>>(CreateLogicalNotExpressionFromSyntaxNode, CreateLogicalNotExpressionFromDictionary));
            CreateScriptNodeFuncDictionary.Add(SyntaxKind.LeftShiftExpression, Tuple.Create<Func<SyntaxNode, IExpressionParser, ScriptNode>, Func<IDictionary<string, object>, IExpressionParser, ScriptNode>>(CreateLeftShiftExpressionFromSyntaxNode, CreateLeftShiftExpressionFromDictionary));
            CreateScriptNodeFuncDictionary.Add(SyntaxKind.RightShiftExpression, Tuple.Create<Func<SyntaxNode, IExpressionParser, ScriptNode>, Func<IDictionary<string, object>, IExpressionParser, ScriptNode>>(CreateRightShiftExpressionFromSyntaxNode, CreateRightShiftExpressionFromDictionary));
            CreateScriptNodeFuncDictionary.Add(SyntaxKind.CoalesceExpression, Tuple.Create<Func<SyntaxNode, IExpressionParser, ScriptNode>, Func<IDictionary<string, object>, IExpressionParser, ScriptNode>>(CreateUnsignedRightShiftExpressionFromSyntaxNode, CreateUnsignedRightShiftExpressionFromDictionary));
            // Compound assignments and plain assignment. Only the operators listed here are
            // registered, so a kind such as LeftShiftAssignmentExpression reaches the empty-node
            // fallback in Create.
            CreateScriptNodeFuncDictionary.Add(SyntaxKind.AddAssignmentExpression, Tuple.Create<Func<SyntaxNode, IExpressionParser, ScriptNode>, Func<IDictionary<string, object>, IExpressionParser, ScriptNode>>(CreateAddAssignmentExpressionFromSyntaxNode, CreateAddAssignmentExpressionFromDictionary));
            CreateScriptNodeFuncDictionary.Add(SyntaxKind.SubtractAssignmentExpression, Tuple.Create<Func<SyntaxNode, IExpressionParser, ScriptNode>, Func<IDictionary<string, object>, IExpressionParser, ScriptNode>>(CreateSubtractAssignmentExpressionFromSyntaxNode, CreateSubtractAssignmentExpressionFromDictionary));
            CreateScriptNodeFuncDictionary.Add(SyntaxKind.DivideAssignmentExpression, Tuple.Create<Func<SyntaxNode, IExpressionParser, ScriptNode>, Func<IDictionary<string, object>, IExpressionParser, ScriptNode>>(CreateDivideAssignmentExpressionFromSyntaxNode, CreateDivideAssignmentExpressionFromDictionary));
            CreateScriptNodeFuncDictionary.Add(SyntaxKind.MultiplyAssignmentExpression, Tuple.Create<Func<SyntaxNode, IExpressionParser, ScriptNode>, Func<IDictionary<string, object>, IExpressionParser, ScriptNode>>(CreateMultiplyAssignmentExpressionFromSyntaxNode, CreateMultiplyAssignmentExpressionFromDictionary));
            CreateScriptNodeFuncDictionary.Add(SyntaxKind.ModuloAssignmentExpression, Tuple.Create<Func<SyntaxNode, IExpressionParser, ScriptNode>, Func<IDictionary<string, object>, IExpressionParser, ScriptNode>>(CreateModuloAssignmentExpressionFromSyntaxNode, CreateModuloAssignmentExpressionFromDictionary));
            CreateScriptNodeFuncDictionary.Add(SyntaxKind.SimpleAssignmentExpression, Tuple.Create<Func<SyntaxNode, IExpressionParser, ScriptNode>, Func<IDictionary<string, object>, IExpressionParser, ScriptNode>>(CreateSimpleAssignmentExpressionFromSyntaxNode, CreateSimpleAssignmentExpressionFromDictionary));
            CreateScriptNodeFuncDictionary.Add(SyntaxKind.AndAssignmentExpression, Tuple.Create<Func<SyntaxNode, IExpressionParser, ScriptNode>, Func<IDictionary<string, object>, IExpressionParser, ScriptNode>>(CreateAndAssignmentExpressionFromSyntaxNode, CreateAndAssignmentExpressionFromDictionary));
            CreateScriptNodeFuncDictionary.Add(SyntaxKind.OrAssignmentExpression, Tuple.Create<Func<SyntaxNode, IExpressionParser, ScriptNode>, Func<IDictionary<string, object>, IExpressionParser, ScriptNode>>(CreateOrAssignmentExpressionFromSyntaxNode, CreateOrAssignmentExpressionFromDictionary));
            CreateScriptNodeFuncDictionary.Add(SyntaxKind.ExclusiveOrAssignmentExpression, Tuple.Create<Func<SyntaxNode, IExpressionParser, ScriptNode>, Func<IDictionary<string, object>, IExpressionParser, ScriptNode>>(CreateExclusiveOrAssignmentExpressionFromSyntaxNode, CreateExclusiveOrAssignmentExpressionFromDictionary));
            // Literal kinds. NullLiteralExpression, among others, is not listed, so it also
            // becomes an EmptyExpressionNode.
            CreateScriptNodeFuncDictionary.Add(SyntaxKind.NumericLiteralExpression, Tuple.Create<Func<SyntaxNode, IExpressionParser, ScriptNode>, Func<IDictionary<string, object>, IExpressionParser, ScriptNode>>(CreateNumericLiteralExpressionFromSyntaxNode, CreateNumericLiteralExpressionFromDictionary));
            CreateScriptNodeFuncDictionary.Add(SyntaxKind.StringLiteralExpression, Tuple.Create<Func<SyntaxNode, IExpressionParser, ScriptNode>, Func<IDictionary<string, object>, IExpressionParser, ScriptNode>>(CreateStringLiteralExpressionFromSyntaxNode, CreateStringLiteralExpressionFromDictionary));
            CreateScriptNodeFuncDictionary.Add(SyntaxKind.CharacterLiteralExpression, Tuple.Create<Func<SyntaxNode, IExpressionParser, ScriptNode>, Func<IDictionary<string, object>, IExpressionParser, ScriptNode>>(CreateCharacterLiteralExpressionFromSyntaxNode, CreateCharacterLiteralExpressionFromDictionary));
            CreateScriptNodeFuncDictionary.Add(SyntaxKind.TrueLiteralExpression, Tuple.Create<Func<SyntaxNode, IExpressionParser, ScriptNode>, Func<IDictionary<string, object>, IExpressionParser, ScriptNode>>(CreateTrueLiteralExpressionFromSyntaxNode, CreateTrueLiteralExpressionFromDictionary));
            CreateScriptNodeFuncDictionary.Add(SyntaxKind.FalseLiteralExpression, Tuple.Create<Func<SyntaxNode, IExpressionParser, ScriptNode>, Func<IDictionary<string, object>, IExpressionParser, ScriptNode>>(CreateFalseLiteralExpressionFromSyntaxNode, CreateFalseLiteralExpressionFromDictionary));
            // IdentifierName is the leaf that most expressions end in. Its syntax creator works
            // out a property tag from the parent node; see IsSimpleProperty.
            CreateScriptNodeFuncDictionary.Add(SyntaxKind.IdentifierName, Tuple.Create<Func<SyntaxNode, IExpressionParser, ScriptNode>, Func<IDictionary<string, object>, IExpressionParser, ScriptNode>>(CreateIdentifierNameFromSyntaxNode, CreateIdentifierNameFromDictionary));
        }

        /// <summary>
        /// Looks up the creators by the kind argument, not by node.Kind(), so the caller decides
        /// which node type is built, and nothing here checks that kind and node agree. Any kind
        /// missing from the table, such as NullLiteralExpression, yields an EmptyExpressionNode
        /// rather than an exception. Unsupported syntax is therefore carried along without any
        /// signal from this method.
        /// </summary>
        public static ScriptNode Create(SyntaxKind kind, SyntaxNode node, IExpressionParser parser)
        {
            Tuple<Func<SyntaxNode, IExpressionParser, ScriptNode>, Func<IDictionary<string, object>, IExpressionParser, ScriptNode>> t;
            // Item1 is the syntax-node creator; the dictionary overload below uses Item2.
            if (CreateScriptNodeFuncDictionary.TryGetValue(kind, out t))
                return t.Item1(node, parser);
            return CreateEmptyExpressionFromSyntaxNode(node, parser);
        }

        /// <summary>
        /// Same dispatch for nodes rebuilt from stored data. The parameters arrive as parser then
        /// data, but the stored delegates take the dictionary first, so the call swaps them. An
        /// unknown kind again gives an EmptyExpressionNode built from the data.
        /// </summary>
        public static ScriptNode Create(SyntaxKind kind, IExpressionParser parser, IDictionary<string, object> data)
        {
            Tuple<Func<SyntaxNode, IExpressionParser, ScriptNode>, Func<IDictionary<string, object>, IExpressionParser, ScriptNode>> t;
            if (CreateScriptNodeFuncDictionary.TryGetValue(kind, out t))
                return t.Item2(data, parser);
            return CreateEmptyExpressionFromDictionary(data, parser);
        }

        /// <summary>
        /// The two fallback creators used by Create. They are not in the table, so they only run
        /// for unregistered kinds.
        /// </summary>
        private static ScriptNode CreateEmptyExpressionFromDictionary(IDictionary<string, object> data, IExpressionParser p)
        {
            return new EmptyExpressionNode(data, p);
        }

        private static ScriptNode CreateEmptyExpressionFromSyntaxNode(SyntaxNode d, IExpressionParser p)
        {
            return new EmptyExpressionNode(d, p);
        }

        /// <summary>
        /// From here on, most creators forward both arguments unchanged to the node constructor of
        /// the same name. Any reading of the syntax node or the dictionary happens in those
        /// constructors, not in this class.
        /// </summary>
        private static ScriptNode CreateBlockFromDictionary(IDictionary<string, object> d, IExpressionParser p)
        {
            return new BlockNode(d, p);
        }

        private static ScriptNode CreateBlockFromSyntaxNode(SyntaxNode d, IExpressionParser p)
        {
            return new BlockNode(d, p);
        }

        /// <summary>
        /// Apart from simple member access, the syntax creator and the dictionary creator of a kind
        /// construct the same node type. A node built from syntax and one rebuilt from data
        /// therefore differ only in what their constructors read.
        /// </summary>
        private static ScriptNode CreateElseClauseFromDictionary(IDictionary<string, object> d, IExpressionParser p)
        {
            return new ElseClauseNode(d, p);
        }

        private static ScriptNode CreateElseClauseFromSyntaxNode(SyntaxNode d, IExpressionParser p)
        {
            return new ElseClauseNode(d, p);
        }

        private static ScriptNode CreateEqualsValueClauseFromDictionary(IDictionary<string, object> d, IExpressionParser p)
        {
            return new EqualsValueClauseNode(d, p);
        }

        private static ScriptNode CreateEqualsValueClauseFromSyntaxNode(SyntaxNode d, IExpressionParser p)
        {
            return new EqualsValueClauseNode(d, p);
        }

        private static ScriptNode CreateExpressionStatementFromDictionary(IDictionary<string, object> d, IExpressionParser p)
        {
            return new ExpressionStatementNode(d, p);
        }

        private static ScriptNode CreateExpressionStatementFromSyntaxNode(SyntaxNode d, IExpressionParser p)
        {
            return new ExpressionStatementNode(d, p);
        }

        private static ScriptNode CreateForStatementFromDictionary(IDictionary<string, object> d, IExpressionParser p)
        {
            return new ForStatementNode(d, p);
        }

        private static ScriptNode CreateForStatementFromSyntaxNode(SyntaxNode d, IExpressionParser p)
        {
            return new ForStatementNode(d, p);
        }

        private static ScriptNode CreateIfStatementFromDictionary(IDictionary<string, object> d, IExpressionParser p)
        {
            return new IfStatementNode(d, p);
        }

        private static ScriptNode CreateIfStatementFromSyntaxNode(SyntaxNode d, IExpressionParser p)
        {
            return new IfStatementNode(d, p);
        }

        private static ScriptNode CreateLocalDeclarationStatementFromDictionary(IDictionary<string, object> d, IExpressionParser p)
        {
            return new LocalDeclarationStatementNode(d, p);
        }

        private static ScriptNode CreateLocalDeclarationStatementFromSyntaxNode(SyntaxNode d, IExpressionParser p)
        {
            return new LocalDeclarationStatementNode(d, p);
        }

        private static ScriptNode CreateVariableDeclarationFromDictionary(IDictionary<string, object> d, IExpressionParser p)
        {
            return new VariableDeclarationNode(d, p);
        }

        private static ScriptNode CreateVariableDeclarationFromSyntaxNode(SyntaxNode d, IExpressionParser p)
        {
            return new VariableDeclarationNode(d, p);
        }

        private static ScriptNode CreateVariableDeclaratorFromDictionary(IDictionary<string, object> d, IExpressionParser p)
        {
            return new VariableDeclaratorNode(d, p);
        }

        private static ScriptNode CreateVariableDeclaratorFromSyntaxNode(SyntaxNode d, IExpressionParser p)
        {
            return new VariableDeclaratorNode(d, p);
        }

        private static ScriptNode CreateWhileStatementFromDictionary(IDictionary<string, object> d, IExpressionParser p)
        {
            return new WhileStatementNode(d, p);
        }

        private static ScriptNode CreateWhileStatementFromSyntaxNode(SyntaxNode d, IExpressionParser p)
        {
            return new WhileStatementNode(d, p);
        }

        private static ScriptNode CreatePostDecrementExpressionFromDictionary(IDictionary<string, object> d, IExpressionParser p)
        {
            return new PostDecrementExpressionNode(d, p);
        }

        private static ScriptNode CreatePostDecrementExpressionFromSyntaxNode(SyntaxNode d, IExpressionParser p)
        {
            return new PostDecrementExpressionNode(d, p);
        }

        private static ScriptNode CreatePostIncrementExpressionFromDictionary(IDictionary<string, object> d, IExpressionParser p)
        {
            return new PostIncrementExpressionNode(d, p);
        }

        private static ScriptNode CreatePostIncrementExpressionFromSyntaxNode(SyntaxNode d, IExpressionParser p)
        {
            return new PostIncrementExpressionNode(d, p);
        }

        private static ScriptNode CreatePreDecrementExpressionFromDictionary(IDictionary<string, object> d, IExpressionParser p)
        {
            return new PreDecrementExpressionNode(d, p);
        }

        private static ScriptNode CreatePreDecrementExpressionFromSyntaxNode(SyntaxNode d, IExpressionParser p)
        {
            return new PreDecrementExpressionNode(d, p);
        }

        private static ScriptNode CreatePreIncrementExpressionFromDictionary(IDictionary<string, object> d, IExpressionParser p)
        {
            return new PreIncrementExpressionNode(d, p);
        }

        private static ScriptNode CreatePreIncrementExpressionFromSyntaxNode(SyntaxNode d, IExpressionParser p)
        {
            return new PreIncrementExpressionNode(d, p);
        }

        private static ScriptNode CreateUnaryMinusExpressionFromDictionary(IDictionary<string, object> d, IExpressionParser p)
        {
            return new UnaryMinusExpressionNode(d, p);
        }

        private static ScriptNode CreateUnaryMinusExpressionFromSyntaxNode(SyntaxNode d, IExpressionParser p)
        {
            return new UnaryMinusExpressionNode(d, p);
        }

        private static ScriptNode CreateUnaryPlusExpressionFromDictionary(IDictionary<string, object> d, IExpressionParser p)
        {
            return new UnaryPlusExpressionNode(d, p);
        }

        private static ScriptNode CreateUnaryPlusExpressionFromSyntaxNode(SyntaxNode d, IExpressionParser p)
        {
            return new UnaryPlusExpressionNode(d, p);
        }

        private static ScriptNode CreateArgumentFromDictionary(IDictionary<string, object> d, IExpressionParser p)
        {
            return new ArgumentNode(d, p);
        }

        private static ScriptNode CreateArgumentFromSyntaxNode(SyntaxNode d, IExpressionParser p)
        {
            return new ArgumentNode(d, p);
        }

        private static ScriptNode CreateArgumentListFromDictionary(IDictionary<string, object> d, IExpressionParser p)
        {
            return new ArgumentListNode(d, p);
        }

        private static ScriptNode CreateArgumentListFromSyntaxNode(SyntaxNode d, IExpressionParser p)
        {
            return new ArgumentListNode(d, p);
        }

        private static ScriptNode CreateBracketedArgumentListFromDictionary(IDictionary<string, object> d, IExpressionParser p)
        {
            return new BracketedArgumentListNode(d, p);
        }

        private static ScriptNode CreateBracketedArgumentListFromSyntaxNode(SyntaxNode d, IExpressionParser p)
        {
            return new BracketedArgumentListNode(d, p);
        }

        private static ScriptNode CreateCastExpressionFromDictionary(IDictionary<string, object> d, IExpressionParser p)
        {
            return new CastExpressionNode(d, p);
        }

        private static ScriptNode CreateCastExpressionFromSyntaxNode(SyntaxNode d, IExpressionParser p)
        {
            return new CastExpressionNode(d, p);
        }

        /// <summary>
        /// Builds the element access node and, when the data marks its target as a plain
        /// identifier, flags the node and its whole subtree as a legacy compound node. Only the
        /// first entry of the Expression list is read. For example, an Expression of [ { Type:
        /// IdentifierName } ] sets the flag, while [ { Type: SimpleMemberAccessExpression } ], a
        /// missing Expression key or an empty list leaves it clear.
        /// </summary>
        private static ScriptNode CreateElementAccessExpressionFromDictionary(IDictionary<string, object> d, IExpressionParser p)
        {
            bool isLegacyCompound = false;
            // Expression must be an IList<object>, and object arrays qualify. Because IList<T> is
            // invariant, a list typed with a narrower element type, such as a List of
            // dictionaries, fails this test and leaves the node unflagged.
            if (d.TryGetValue("Expression", out var expr))
            {
                if (expr is IList<object> exprList && exprList.Any())
                {
                    // A Type entry holding null gives null from ?.ToString(), which never equals
                    // the string, so it counts the same as a missing Type.
                    if (exprList[0] is IDictionary<string, object> firstExpr && firstExpr.TryGetValue("Type", out var exprType))
                    {
                        // String == is an ordinal, case-sensitive comparison, so a value such as
                        // identifierName does not match.
                        if (exprType?.ToString() == "IdentifierName")
                        {
                            isLegacyCompound = true;
                        }
                    }
                }
            }
            // The decision is taken from the raw dictionary before construction, and the flag is
            // applied afterwards so that whatever Children the finished node holds by then are
            // marked too.
            var node = new ElementAccessExpressionNode(d, p);
            if (isLegacyCompound)
            {
                MarkAsLegacyCompoundNode(node);
            }
            return node;
        }

        /// <summary>
        /// The syntax-node path never sets the legacy flag; only data loaded through the dictionary
        /// overload can carry it.
        /// </summary>
        private static ScriptNode CreateElementAccessExpressionFromSyntaxNode(SyntaxNode d, IExpressionParser p)
        {
            return new ElementAccessExpressionNode(d, p);
        }

        private static ScriptNode CreateInvocationExpressionFromDictionary(IDictionary<string, object> d, IExpressionParser p)
        {
            return new InvocationExpressionNode(d, p);
        }

        private static ScriptNode CreateInvocationExpressionFromSyntaxNode(SyntaxNode d, IExpressionParser p)
        {
            return new InvocationExpressionNode(d, p);
        }

        private static ScriptNode CreateParenthesizedExpressionFromDictionary(IDictionary<string, object> d, IExpressionParser p)
        {
            return new ParenthesizedExpressionNode(d, p);
        }

        private static ScriptNode CreateParenthesizedExpressionFromSyntaxNode(SyntaxNode d, IExpressionParser p)
        {
            return new ParenthesizedExpressionNode(d, p);
        }

        private static ScriptNode CreateAddExpressionFromDictionary(IDictionary<string, object> d, IExpressionParser p)
        {
            return new AddExpressionNode(d, p);
        }

        private static ScriptNode CreateAddExpressionFromSyntaxNode(SyntaxNode d, IExpressionParser p)
        {
            return new AddExpressionNode(d, p);
        }

        private static ScriptNode CreateBitwiseAndExpressionFromDictionary(IDictionary<string, object> d, IExpressionParser p)
        {
            return new BitwiseAndExpressionNode(d, p);
        }

        private static ScriptNode CreateBitwiseAndExpressionFromSyntaxNode(SyntaxNode d, IExpressionParser p)
        {
            return new BitwiseAndExpressionNode(d, p);
        }

        private static ScriptNode CreateBitwiseNotExpressionFromDictionary(IDictionary<string, object> d, IExpressionParser p)
        {
            return new BitwiseNotExpressionNode(d, p);
        }

        private static ScriptNode CreateBitwiseNotExpressionFromSyntaxNode(SyntaxNode d, IExpressionParser p)
        {
            return new BitwiseNotExpressionNode(d, p);
        }

        private static ScriptNode CreateBitwiseOrExpressionFromDictionary(IDictionary<string, object> d, IExpressionParser p)
        {
            return new BitwiseOrExpressionNode(d, p);
        }

        private static ScriptNode CreateBitwiseOrExpressionFromSyntaxNode(SyntaxNode d, IExpressionParser p)
        {
            return new BitwiseOrExpressionNode(d, p);
        }

        private static ScriptNode CreateDivideExpressionFromDictionary(IDictionary<string, object> d, IExpressionParser p)
        {
            return new DivideExpressionNode(d, p);
        }

        private static ScriptNode CreateDivideExpressionFromSyntaxNode(SyntaxNode d, IExpressionParser p)
        {
            return new DivideExpressionNode(d, p);
        }

        private static ScriptNode CreateEqualsExpressionFromDictionary(IDictionary<string, object> d, IExpressionParser p)
        {
            return new EqualsExpressionNode(d, p);
        }

        private static ScriptNode CreateEqualsExpressionFromSyntaxNode(SyntaxNode d, IExpressionParser p)
        {
            return new EqualsExpressionNode(d, p);
        }

        private static ScriptNode CreateExclusiveOrExpressionFromDictionary(IDictionary<string, object> d, IExpressionParser p)
        {
            return new ExclusiveOrExpressionNode(d, p);
        }

        private static ScriptNode CreateExclusiveOrExpressionFromSyntaxNode(SyntaxNode d, IExpressionParser p)
        {
            return new ExclusiveOrExpressionNode(d, p);
        }

        private static ScriptNode CreateGreaterThanExpressionFromDictionary(IDictionary<string, object> d, IExpressionParser p)
        {
            return new GreaterThanExpressionNode(d, p);
        }

        private static ScriptNode CreateGreaterThanExpressionFromSyntaxNode(SyntaxNode d, IExpressionParser p)
        {
            return new GreaterThanExpressionNode(d, p);
        }

        private static ScriptNode CreateGreaterThanOrEqualExpressionFromDictionary(IDictionary<string, object> d, IExpressionParser p)
        {
            return new GreaterThanOrEqualExpressionNode(d, p);
        }

        private static ScriptNode CreateGreaterThanOrEqualExpressionFromSyntaxNode(SyntaxNode d, IExpressionParser p)
        {
            return new GreaterThanOrEqualExpressionNode(d, p);
        }

        private static ScriptNode CreateLeftShiftExpressionFromDictionary(IDictionary<string, object> d, IExpressionParser p)
        {
            return new LeftShiftExpressionNode(d, p);
        }

        private static ScriptNode CreateLeftShiftExpressionFromSyntaxNode(SyntaxNode d, IExpressionParser p)
        {
            return new LeftShiftExpressionNode(d, p);
        }

        private static ScriptNode CreateLessThanExpressionFromDictionary(IDictionary<string, object> d, IExpressionParser p)
        {
            return new LessThanExpressionNode(d, p);
        }

        private static ScriptNode CreateLessThanExpressionFromSyntaxNode(SyntaxNode d, IExpressionParser p)
        {
            return new LessThanExpressionNode(d, p);
        }

        private static ScriptNode CreateLessThanOrEqualExpressionFromDictionary(IDictionary<string, object> d, IExpressionParser p)
        {
            return new LessThanOrEqualExpressionNode(d, p);
        }

        private static ScriptNode CreateLessThanOrEqualExpressionFromSyntaxNode(SyntaxNode d, IExpressionParser p)
        {
            return new LessThanOrEqualExpressionNode(d, p);
        }

        private static ScriptNode CreateLogicalAndExpressionFromDictionary(IDictionary<string, object> d, IExpressionParser p)
        {
            return new LogicalAndExpressionNode(d, p);
        }

        private static ScriptNode CreateLogicalAndExpressionFromSyntaxNode(SyntaxNode d, IExpressionParser p)
        {
            return new LogicalAndExpressionNode(d, p);
        }

        private static ScriptNode CreateLogicalNotExpressionFromDictionary(IDictionary<string, object> d, IExpressionParser p)
        {
            return new LogicalNotExpressionNode(d, p);
        }

        private static ScriptNode CreateLogicalNotExpressionFromSyntaxNode(SyntaxNode d, IExpressionParser p)
        {
            return new LogicalNotExpressionNode(d, p);
        }

        private static ScriptNode CreateLogicalOrExpressionFromDictionary(IDictionary<string, object> d, IExpressionParser p)
        {
            return new LogicalOrExpressionNode(d, p);
        }

        private static ScriptNode CreateLogicalOrExpressionFromSyntaxNode(SyntaxNode d, IExpressionParser p)
        {
            return new LogicalOrExpressionNode(d, p);
        }

        private static ScriptNode CreateModuloExpressionFromDictionary(IDictionary<string, object> d, IExpressionParser p)
        {
            return new ModuloExpressionNode(d, p);
        }

        private static ScriptNode CreateModuloExpressionFromSyntaxNode(SyntaxNode d, IExpressionParser p)
        {
            return new ModuloExpressionNode(d, p);
        }

        private static ScriptNode CreateMultiplyExpressionFromDictionary(IDictionary<string, object> d, IExpressionParser p)
        {
            return new MultiplyExpressionNode(d, p);
        }

        private static ScriptNode CreateMultiplyExpressionFromSyntaxNode(SyntaxNode d, IExpressionParser p)
        {
            return new MultiplyExpressionNode(d, p);
        }

        private static ScriptNode CreateNotEqualsExpressionFromDictionary(IDictionary<string, object> d, IExpressionParser p)
        {
            return new NotEqualsExpressionNode(d, p);
        }

        private static ScriptNode CreateNotEqualsExpressionFromSyntaxNode(SyntaxNode d, IExpressionParser p)
        {
            return new NotEqualsExpressionNode(d, p);
        }

        private static ScriptNode CreateRightShiftExpressionFromDictionary(IDictionary<string, object> d, IExpressionParser p)
        {
            return new RightShiftExpressionNode(d, p);
        }

        private static ScriptNode CreateRightShiftExpressionFromSyntaxNode(SyntaxNode d, IExpressionParser p)
        {
            return new RightShiftExpressionNode(d, p);
        }

        /// <summary>
        /// Mirrors the element access creator with the opposite sense: the flag is set unless the
        /// first Expression entry says its ObjectType is Property. The key must still be present. [
        /// { ObjectType: Variable } ] and [ { ObjectType: null } ] both set the flag, and [ {
        /// ObjectType: Property } ] does not. A first entry with no ObjectType key, a missing
        /// Expression or an empty list also leaves it clear.
        /// </summary>
        private static ScriptNode CreateSimpleMemberAccessExpressionFromDictionary(IDictionary<string, object> d, IExpressionParser p)
        {
            bool isLegacyCompound = false;
            if (d.TryGetValue("Expression", out var expr))
            {
                if (expr is IList<object> exprList && exprList.Any())
                {
                    if (exprList[0] is IDictionary<string, object> firstExpr && firstExpr.TryGetValue("ObjectType", out var objType))
                    {
                        if (objType?.ToString() != "Property")
                        {
                            isLegacyCompound = true;
                        }
                    }
                }
            }
            // As with element access, marking happens only after the constructor returns, so the
            // node's Children at that point are covered.
            var node = new SimpleMemberAccessExpressionNode(d, p);
            if (isLegacyCompound)
            {
                MarkAsLegacyCompoundNode(node);
            }
            return node;
        }

        /// <summary>
        /// Sets the flag on the node before visiting its Children, then recurses into each of them,
        /// so every node below also carries it. The depth of the call stack equals the depth of the
        /// subtree. Nothing in this class clears the flag, so a node once marked stays marked.
        /// </summary>
        private static void MarkAsLegacyCompoundNode(ScriptNode node)
        {
            node.IsLegacyCompoundNode = true;
            foreach (var child in node.Children)
            {
                MarkAsLegacyCompoundNode(child.As<ScriptNode>());
            }
        }

        private static SimpleMemberAccessExpressionNode CreateSimpleMemberAccessExpressionFromSyntaxNode(SyntaxNode d, IExpressionParser p)
        {
            // Checked first because the d.ToString() calls below would otherwise throw a
            // NullReferenceException that does not name the argument.
            if (d == null) throw new ArgumentNullException(nameof(d), "SyntaxNode is null");

            // SyntaxNode.ToString() gives the node's text without leading and trailing trivia, so
            // comments or whitespace around the expression do not affect the prefix tests below.
            string nameWithoutNamespace = TokenNodeHelper.GetNameWithoutNamespace(d.ToString());

            // Worked cases: @Variable.Count and foo.bar both take the variable branch, and
            // @Device.Speed takes the plain branch. So does @variable.Count, because an Ordinal
            // StartsWith is case-sensitive and that text still contains @.
            if (d.ToString().StartsWith("@Variable", StringComparison.Ordinal) || !d.ToString().Contains("@"))
                return new VariableSimpleMemberAccessExpressionNode(d, p, nameWithoutNamespace, Guid.NewGuid());

            // ReplaceAtTheRate receives the full text, namespace part included, whereas the
            // variable branch uses the shortened name.
            return new SimpleMemberAccessExpressionNode(d, p, Utils.ReplaceAtTheRate(d.ToString()));
        }

        private static ScriptNode CreateSubtractExpressionFromDictionary(IDictionary<string, object> d, IExpressionParser p)
        {
            return new SubtractExpressionNode(d, p);
        }

        private static ScriptNode CreateSubtractExpressionFromSyntaxNode(SyntaxNode d, IExpressionParser p)
        {
            return new SubtractExpressionNode(d, p);
        }

        private static ScriptNode CreateUnsignedRightShiftExpressionFromDictionary(IDictionary<string, object> d, IExpressionParser p)
        {
            return new UnsignedRightShiftExpressionNode(d, p);
        }

        private static ScriptNode CreateUnsignedRightShiftExpressionFromSyntaxNode(SyntaxNode d, IExpressionParser p)
        {
            return new UnsignedRightShiftExpressionNode(d, p);
        }

        private static ScriptNode CreateAddAssignmentExpressionFromDictionary(IDictionary<string, object> d, IExpressionParser p)
        {
            return new AddAssignmentExpressionNode(d, p);
        }

        private static ScriptNode CreateAddAssignmentExpressionFromSyntaxNode(SyntaxNode d, IExpressionParser p)
        {
            return new AddAssignmentExpressionNode(d, p);
        }

        private static ScriptNode CreateAndAssignmentExpressionFromDictionary(IDictionary<string, object> d, IExpressionParser p)
        {
            return new AndAssignmentExpressionNode(d, p);
        }

        private static ScriptNode CreateAndAssignmentExpressionFromSyntaxNode(SyntaxNode d, IExpressionParser p)
        {
            return new AndAssignmentExpressionNode(d, p);
        }

        private static ScriptNode CreateDivideAssignmentExpressionFromDictionary(IDictionary<string, object> d, IExpressionParser p)
        {
            return new DivideAssignmentExpressionNode(d, p);
        }

        private static ScriptNode CreateDivideAssignmentExpressionFromSyntaxNode(SyntaxNode d, IExpressionParser p)
        {
            return new DivideAssignmentExpressionNode(d, p);
        }

        private static ScriptNode CreateExclusiveOrAssignmentExpressionFromDictionary(IDictionary<string, object> d, IExpressionParser p)
        {
            return new ExclusiveOrAssignmentExpressionNode(d, p);
        }

        private static ScriptNode CreateExclusiveOrAssignmentExpressionFromSyntaxNode(SyntaxNode d, IExpressionParser p)
        {
            return new ExclusiveOrAssignmentExpressionNode(d, p);
        }

        private static ScriptNode CreateModuloAssignmentExpressionFromDictionary(IDictionary<string, object> d, IExpressionParser p)
        {
            return new ModuloAssignmentExpressionNode(d, p);
        }

        private static ScriptNode CreateModuloAssignmentExpressionFromSyntaxNode(SyntaxNode d, IExpressionParser p)
        {
            return new ModuloAssignmentExpressionNode(d, p);
        }

        private static ScriptNode CreateMultiplyAssignmentExpressionFromDictionary(IDictionary<string, object> d, IExpressionParser p)
        {
            return new MultiplyAssignmentExpressionNode(d, p);
        }

        private static ScriptNode CreateMultiplyAssignmentExpressionFromSyntaxNode(SyntaxNode d, IExpressionParser p)
        {
            return new MultiplyAssignmentExpressionNode(d, p);
        }

        private static ScriptNode CreateOrAssignmentExpressionFromDictionary(IDictionary<string, object> d, IExpressionParser p)
        {
            return new OrAssignmentExpressionNode(d, p);
        }

        private static ScriptNode CreateOrAssignmentExpressionFromSyntaxNode(SyntaxNode d, IExpressionParser p)
        {
            return new OrAssignmentExpressionNode(d, p);
        }

        private static ScriptNode CreateSimpleAssignmentExpressionFromDictionary(IDictionary<string, object> d, IExpressionParser p)
        {
            return new SimpleAssignmentExpressionNode(d, p);
        }

        private static ScriptNode CreateSimpleAssignmentExpressionFromSyntaxNode(SyntaxNode d, IExpressionParser p)
        {
            return new SimpleAssignmentExpressionNode(d, p);
        }

        private static ScriptNode CreateSubtractAssignmentExpressionFromDictionary(IDictionary<string, object> d, IExpressionParser p)
        {
            return new SubtractAssignmentExpressionNode(d, p);
        }

        private static ScriptNode CreateSubtractAssignmentExpressionFromSyntaxNode(SyntaxNode d, IExpressionParser p)
        {
            return new SubtractAssignmentExpressionNode(d, p);
        }

        private static ScriptNode CreateCharacterLiteralExpressionFromDictionary(IDictionary<string, object> d, IExpressionParser p)
        {
            return new CharacterLiteralExpressionNode(d, p);
        }

        private static ScriptNode CreateCharacterLiteralExpressionFromSyntaxNode(SyntaxNode d, IExpressionParser p)
        {
            return new CharacterLiteralExpressionNode(d, p);
        }

        private static ScriptNode CreateFalseLiteralExpressionFromDictionary(IDictionary<string, object> d, IExpressionParser p)
        {
            return new FalseLiteralExpressionNode(d, p);
        }

        private static ScriptNode CreateFalseLiteralExpressionFromSyntaxNode(SyntaxNode d, IExpressionParser p)
        {
            return new FalseLiteralExpressionNode(d, p);
        }

        private static ScriptNode CreateNumericLiteralExpressionFromDictionary(IDictionary<string, object> d, IExpressionParser p)
        {
            return new NumericLiteralExpressionNode(d, p);
        }

        private static ScriptNode CreateNumericLiteralExpressionFromSyntaxNode(SyntaxNode d, IExpressionParser p)
        {
            return new NumericLiteralExpressionNode(d, p);
        }

        private static ScriptNode CreateStringLiteralExpressionFromDictionary(IDictionary<string, object> d, IExpressionParser p)
        {
            return new StringLiteralExpressionNode(d, p);
        }

        private static ScriptNode CreateStringLiteralExpressionFromSyntaxNode(SyntaxNode d, IExpressionParser p)
        {
            return new StringLiteralExpressionNode(d, p);
        }

        private static ScriptNode CreateTrueLiteralExpressionFromDictionary(IDictionary<string, object> d, IExpressionParser p)
        {
            return new TrueLiteralExpressionNode(d, p);
        }

        private static ScriptNode CreateTrueLiteralExpressionFromSyntaxNode(SyntaxNode d, IExpressionParser p)
        {
            return new TrueLiteralExpressionNode(d, p);
        }

        /// <summary>
        /// No tag is passed here, so an identifier rebuilt from data relies on the two-argument
        /// IdentifierNameNode constructor alone.
        /// </summary>
        private static ScriptNode CreateIdentifierNameFromDictionary(IDictionary<string, object> d, IExpressionParser p)
        {
            return new IdentifierNameNode(d, p);
        }

        /// <summary>
        /// Unlike the dictionary creator, this passes a third argument: the tag IsSimpleProperty
        /// derives from where the identifier sits in the tree, or an empty string when no case
        /// applies.
        /// </summary>
        private static ScriptNode CreateIdentifierNameFromSyntaxNode(SyntaxNode d, IExpressionParser p)
        {
            return new IdentifierNameNode(d, p, IsSimpleProperty(d));
        }

        private static string GetNamespace(MemberAccessExpressionSyntax d)
        {
            var result = d.Expression.ToString();

            // StartsWith with Ordinal makes the @ test an exact character match, independent of
            // the current culture.
            if (result.Contains(".") || !result.StartsWith("@", StringComparison.Ordinal))
                result = string.Empty;

            return result;
        }

        private static string InvocationCheck(SyntaxNode d)
        {
            // The null-conditional lets a null node, or a node with no parent, return empty
            // instead of throwing.
            if (!(d?.Parent is Microsoft.CodeAnalysis.CSharp.Syntax.InvocationExpressionSyntax invocationExpr))
                return string.Empty;

            return (invocationExpr.Expression.GetText()).ToString().Replace(" ", string.Empty) == d.ToString()
                ? "@Property" : string.Empty;
        }

        private static string IsSimpleProperty(SyntaxNode d)
        {
            var memberAccess = MemberAccessCheck(d) ?? string.Empty;
            if (!string.IsNullOrEmpty(memberAccess))
                return memberAccess;

            return InvocationCheck(d);
        }

        private static string MemberAccessCheck(SyntaxNode d)
        {
            if (!(d?.Parent is MemberAccessExpressionSyntax memberAccessExpr))
                return string.Empty;

            if ((memberAccessExpr).Name.Equals(d))
            {
                var ns = GetNamespace(memberAccessExpr);
                if (!string.IsNullOrEmpty(ns))
                    return ns;

                // Reached when the left side is not a lone @ segment, which includes every plain
                // dotted name such as obj.Speed or a.b.c.
                return "@Property";
            }

            // Passing d.Parent, the member access itself, makes the invocation test one level up,
            // on the expression that would be the callee.
            if ((memberAccessExpr).Expression.Equals(d))
                return InvocationCheck(d.Parent);

            // Returns empty when d matches neither side, so IsSimpleProperty then falls back to
            // InvocationCheck on d itself.
            return string.Empty;
        }
    }
}
