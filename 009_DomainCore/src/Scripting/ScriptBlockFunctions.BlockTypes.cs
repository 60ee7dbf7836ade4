/*
 * Validates script-block properties and works out the value type a script block produces,
 * reporting problems as ErrorInfo objects, where null means no error. Array variables are checked
 * for a single dimension, a string element type and no external children. Color and
 * indirect-variable bindings are checked against the primary binding source and its property
 * definition. Type inference starts at GetScriptBlockTypeWithErrorInfoAsync, which dispatches on
 * the block kind; operator blocks fetch their operand blocks through an IScriptService and recurse
 * into them. Binary operators then compare the operand types and report a mismatch as an error.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Domain.Core.BindingSystem;
using Domain.Core.CodeGeneration;
using Domain.Core.Common;
using Domain.Core.Intellisense;
using Domain.Core.Intellisense.Internals;
using Domain.Core.LanguageSystem;
using Domain.Core.PropertySystem;
using Domain.Core.ValidationSystem;
using Domain.Core.VariableManagement;
using BindingValue = Domain.Core.PropertySystem.BindingValue;


#endregion

#pragma warning disable 1591, 1573

namespace Domain.Core.Scripting
{
	public static partial class ScriptBlockFunctions
	{
		private static ErrorInfo ValidateArrayVariableProperties( PropertyInfoCollection propertyValues )
		{
			// Fails when IsArray is missing or false, or when a ParentId is present at all,
			// whatever its value. Either way an INVALIDTYPE error is returned with the parameter
			// "ArrayParent".
			if( !propertyValues.TryGetPropertyValue<bool>( "IsArray", out bool isArray ) || !isArray
				|| propertyValues.TryGetPropertyValue<Guid>( "ParentId", out Guid parentId )
			)
			{
				return new ErrorInfo()
				{
					ErrorLevel = ErrorLevel.Error,
					ErrorMessageKey = "BUILD_ERROR_MESSAGE_INVALIDTYPE",
					Metadata = new Dictionary<string, object>()
					{
						{ "Parameters", "ArrayParent" }
					}
				};
			}

			// Dimension must be present, and a comma marks more than one dimension. For example,
			// "10" passes and "10,5" is rejected.
			if( !propertyValues.TryGetPropertyValue<string>( "Dimension", out string dimension ) || dimension.Contains(","))
			{
				return new ErrorInfo()
				{
					ErrorLevel = ErrorLevel.Error,
					ErrorMessageKey = "FBZ_ARRAY_SINGLEDIMENSION_MESSAGE"
				};
			}

			// The array counts as a UDT array only when the UdtType property exists and holds a
			// non-null value. That non-null value is what lets the helper call
			// udtType.Value.ToString() without a null check.
			bool isUdtArray = propertyValues.TryGetValue( "UdtType", out PropertyInfo udtProperty ) && ( udtProperty.Value != null );
			// The first check has already required IsArray to be present and true, so this repeats
			// that result.
			bool isArrayVariable = propertyValues.TryGetPropertyValue<bool>( "IsArray", out bool isArrayTyped ) && isArrayTyped;
			// The return value is ignored; the helper reads DataType only for arrays that are not
			// UDT arrays.
			propertyValues.TryGetPropertyValue<string>( "DataType", out string dataType );

			if( GetLevelAndDataTypeErrorForStringSearchArray( isArrayVariable, isUdtArray, dataType, udtProperty, out ErrorInfo errorInfo ) )
			{
				return errorInfo;
			}

			// An array with external children is the case that gets rejected.
			if( propertyValues.TryGetPropertyValue<bool>( "HasExternalChildren", out bool hasExternalChildren )
				&& hasExternalChildren
			)
			{
				return new ErrorInfo()
				{
					ErrorLevel = ErrorLevel.Error,
					ErrorMessageKey = "FBZ_INTERNALARRAY_MESSAGE"
				};
			}
			return null;
		}

        /// <summary>
        /// Returns true and sets errorInfo when the element type of an array is unacceptable; for
        /// non-arrays it always returns false. The element type must first be primitive and then
        /// exactly String. The type comes from DataType for plain arrays and from the UdtType value
        /// otherwise. For example, DataType "String" passes. A primitive that is not String gets
        /// INVALIDTYPE with the parameter "String". A non-primitive type gets SINGLELEVEL_ARRAY
        /// instead.
        /// </summary>
        private static bool GetLevelAndDataTypeErrorForStringSearchArray( bool isArray, bool isUdtArray, string dataType, PropertyInfo udtType, out ErrorInfo errorInfo )
		{
            
			if( isArray)
			{
				if( !isUdtArray && !VariableType.IsPrimitiveType( dataType ) )
				{
					errorInfo = new ErrorInfo()
					{
						ErrorLevel = ErrorLevel.Error,
						ErrorMessageKey = "FBZ_SINGLELEVEL_ARRAY_MESSAGE"
					};
					return true;
				}

				if( isUdtArray && !VariableType.IsPrimitiveType( udtType.Value.ToString() ))
				{
					errorInfo = new ErrorInfo()
					{
						ErrorLevel = ErrorLevel.Error,
						ErrorMessageKey = "FBZ_SINGLELEVEL_ARRAY_MESSAGE"
					};
					return true;
				}

				// The primitive test has passed by this point, so a non-string type gets
				// INVALIDTYPE rather than SINGLELEVEL_ARRAY.
				if( !isUdtArray )
				{
					if( dataType != VariableTypes.String.ToString() )
					{
						errorInfo = new ErrorInfo()
						{
							ErrorLevel = ErrorLevel.Error,
							ErrorMessageKey = "BUILD_ERROR_MESSAGE_INVALIDTYPE",
							Metadata = new Dictionary<string, object>()
							{
								{ "Parameters",  VariableTypes.String.ToString() }
							}
						};
						return true;
					}
				}

				if( isUdtArray )
				{
					if(udtType.Value?.ToString() != VariableTypes.String.ToString()
						)
					{
						errorInfo = new ErrorInfo()
						{
							ErrorLevel = ErrorLevel.Error,
							ErrorMessageKey = "BUILD_ERROR_MESSAGE_INVALIDTYPE",
							Metadata = new Dictionary<string, object>()
							{
								{ "Parameters",  VariableTypes.String.ToString() }
							}
						};
						return true;
					}
				}  
			}

			errorInfo = null;
			return false;
		}

		/// <summary>
		/// The property must hold a ScreenObject child block, whose Value binding must reach a
		/// brush-typed property through its primary source. An unset Value binding is not an error.
		/// bindingSource stays null until the primary source is resolved. From then on it is
		/// returned to the caller even when a later check fails.
		/// </summary>
		private static ErrorInfo ValidateColorProperty( FunctionParameter props, out BindingSource bindingSource )
		{
			string fullName = props.PropertyToBeValidated.PropertyFullName;
			bindingSource = null;
			if( !props.PropertyValues.TryGetPropertyValue<ScriptBlock>( fullName, out ScriptBlock scriptBlock ) )
			{
				return new ErrorInfo()
				{
					ErrorLevel = ErrorLevel.Error,
					ErrorMessageKey = "BUILD_ERROR_MESSAGE_NOTCONNECTEDCHILD",
				};
			}
			// The type-name comparison is ordinal, so it is case-sensitive.
			if( !scriptBlock.ScriptTypeName.Equals( "ScreenObject", StringComparison.Ordinal ) )
			{
				return new ErrorInfo()
				{
					ErrorLevel = ErrorLevel.Error,
					ErrorMessageKey = "BUILD_ERROR_MESSAGE_INVALID_CHILDBLOCK",
				};
			}
			if( !scriptBlock.TryGetValue<BindingValue>( "Value", out BindingValue valueBinding ) || valueBinding.IsUndefined )
			{
				// Not specified, no error.
				return null;
			}
			// The isValid flag is not consulted here; only a null source counts as an error.
			bindingSource = BindingValidationHelper.TryGetPrimarySource( valueBinding, out bool isValid );
			if( bindingSource == null )
			{
				return new ErrorInfo()
				{
					ErrorLevel = ErrorLevel.Error,
					ErrorMessageKey = "BUILD_ERROR_MESSAGE_UNDEFINEDSELECTION"
				};
			}

			if( string.IsNullOrEmpty( bindingSource.PropertyFullName ) )
			{
				return new ErrorInfo()
				{
					ErrorLevel = ErrorLevel.Error,
					ErrorMessageKey = "BUILD_ERROR_MESSAGE_NO_PROPERTY"
				};
			}

			// check if its property of color type
			var selectedProperty = PropertyHelper.PropertyDefinitionStore.GetPropertyDefinition( bindingSource.ObjectType,
				bindingSource.SubType, bindingSource.PropertyFullName );

			if( selectedProperty == null )
			{
				return new ErrorInfo()
				{
					ErrorLevel = ErrorLevel.Error,
					ErrorMessageKey = "BUILD_ERROR_MESSAGE_NO_PROPERTY"
				};
			}

			if( !BrushTypes.IsBrush( selectedProperty.PropertyType ) )
			{
				return new ErrorInfo()
				{
					ErrorLevel = ErrorLevel.Error,
					ErrorMessageKey = "BUILD_ERROR_MESSAGE_NO_COLOR_PROPERTY"
				};
			}
			// No error
			return null;
		}

		/// <summary>
		/// Returns an ErrorInfo or null. The target check runs first, then type inference. Only an
		/// error found during inference is passed on, and any inferred type, Any included, ends in
		/// null.
		/// </summary>
		private static async Task<object> ValidateTypeSpecificBlockAsync( FunctionParameter props, bool isTarget = false )
		{
			string fullName = props.PropertyToBeValidated.PropertyFullName;
			if( !props.PropertyValues.TryGetPropertyValue<ScriptBlock>( fullName, out ScriptBlock block ) )
			{
				// Not specified, no error.
				return null;

			}
			var errorInfo = ValidateReadWritePropertyForTarget(block);
			if (errorInfo != null)
            {
				return errorInfo;
            }

			// ScreenId is needed to obtain the script service that fetches operand blocks; without
			// it, type inference is skipped.
			if( !props.PropertyValues.TryGetPropertyValue( "ScreenId", out Guid screenId ) )
			{
				return null;
			}
			TypeValidationResult dataTypeError = await GetScriptBlockTypeWithErrorInfoAsync( block, props, screenId ).ConfigureAwait( false );
			if( dataTypeError?.ErrorInfo != null )
			{
				return dataTypeError.ErrorInfo;
			}

			bool isValidDataType = dataTypeError?.DisplayName?.Equals( VariableTypes.Any.ToString(), StringComparison.OrdinalIgnoreCase ) == true;
			if( isValidDataType )
			{
				// No error will be returned for any type
				return null;
			}

			return null;
		}

		/// <summary>
		/// Blocks that resolve to a property definition can be targets only when that property
		/// supports TwoWay binding. Blocks that resolve to no definition, such as constants or
		/// variables, pass.
		/// </summary>
		private static ErrorInfo ValidateReadWritePropertyForTarget( ScriptBlock scriptBlock)
        {
			var definition = GetPropertyDefinitionForValueBlockAndErrorInfo( scriptBlock, out var errorInfos );
			if( errorInfos is not null 
				&& errorInfos.ErrorLevel == ErrorLevel.Error )
            {
				return errorInfos;
            }
			if( definition == null )
            {
				return null;
            }
			// A property whose mode is anything other than TwoWay cannot be written to, so it
			// cannot be a target.
			if (definition.SupportedBindingMode != BindingMode.TwoWay)
            {
				return new ErrorInfo()
				{
					ErrorLevel = ErrorLevel.Error,
					ErrorMessageKey = "BUILD_ERROR_MESSAGE_TARGET_READONLY",
				};
			}
            return null;
        }

		/// <summary>
		/// Only a definition that explicitly disallows being a binding source fails. A null
		/// definition passes, because comparing null with false yields false.
		/// </summary>
		private static ErrorInfo ValidateReadOnlyPropertyForSource( ScriptBlock scriptBlock )
		{
			var definition = GetPropertyDefinitionForValueBlockAndErrorInfo( scriptBlock, out ErrorInfo errorInfo );
			if( errorInfo is not null 
				&& errorInfo.ErrorLevel == ErrorLevel.Error )
			{
				return errorInfo;
			}
			if( definition?.AllowAsBindingSource == false )
			{
				return new ErrorInfo()
				{
					ErrorLevel = ErrorLevel.Error,
					ErrorMessageKey = "ERROR_MESSAGE_NOT_READONLY_OR_CONSTANT",
				};
			}
			return null;
		}


		/// <summary>
		/// Throws for a null block. A null return with no error means there is nothing to check: a
		/// non-value block, a Constant or LanguageTextId, an unset binding, no primary source, or a
		/// variable source without a property. The only case that sets an error is a source of
		/// another object type with no property name; it returns null together with NO_PROPERTY.
		/// </summary>
		private static PropertyDefinition GetPropertyDefinitionForValueBlockAndErrorInfo( ScriptBlock scriptBlock, out ErrorInfo errorInfo )
		{
			if( scriptBlock == null )
			{
				throw new ArgumentNullException( nameof( scriptBlock ) );
			}
			errorInfo = null;

			// These type-name comparisons ignore case.
			if( scriptBlock.ScriptObjectType != ScriptBlockType.Value
				|| scriptBlock.ScriptTypeName.Equals( "Constant", StringComparison.OrdinalIgnoreCase )
				|| scriptBlock.ScriptTypeName.Equals( "LanguageTextId", StringComparison.OrdinalIgnoreCase )
			)
			{
				// Allowed
				return null;
			}

			// The name of the property that holds the binding depends on the block's type name.
			string propName = CodeGeneratorHelper.GetValueBlockSourcePropertyName( scriptBlock.ScriptTypeName );

			if( !scriptBlock.TryGetValue<BindingValue>( propName, out BindingValue bind ) || bind.IsUndefined )
			{
				// Not specified
				return null;
			}
			BindingSource bindingSource = BindingValidationHelper.TryGetPrimarySource( bind, out bool isValid );
			if( bindingSource == null )
			{
				return null;
			}

			// Only null is tested here, so an empty property name still goes to the definition
			// lookup.
			if( bindingSource.PropertyFullName != null )
			{
				return PropertyHelper.PropertyDefinitionStore.GetPropertyDefinition(
					bindingSource.ObjectType,
					bindingSource.SubType,
					bindingSource.PropertyFullName );
			}
			else if( bindingSource.ObjectType == ObjectType.Variable || bindingSource.ObjectType == ObjectType.ExternalVariable )
			{
				// pass no error
				return null;
			}
			errorInfo = new ErrorInfo()
			{
				ErrorLevel = ErrorLevel.Error,
				ErrorMessageKey = "BUILD_ERROR_MESSAGE_NO_PROPERTY"
			};
			return null;
		}


		/// <summary>
		/// The script service is obtained for the given store and screen, and the block kind then
		/// selects the inference routine. Operator routines call back into this method for each
		/// operand, so nested expressions are typed recursively. Unknown kinds yield an Undefined
		/// type with no display name and no error. The result is built as display name, primitive
		/// type, then error.
		/// </summary>
		private static async Task<TypeValidationResult> GetScriptBlockTypeWithErrorInfoAsync( ScriptBlock scriptBlock, FunctionParameter props, Guid screenId )
		{
			IScriptService scriptService = props.ValidationContext.ServiceFactory.GetService<IScriptService>(props.ValidationContext.StoreInfo, screenId);
			return scriptBlock.ScriptObjectType switch
			{
				ScriptBlockType.Value => await GetValueBlockTypeWithErrorInfoAsync( scriptBlock, props ).ConfigureAwait( false ),
				ScriptBlockType.Logic => await GetLogicBlockTypeAsync( scriptBlock, props, scriptService, screenId ).ConfigureAwait( false ),
				ScriptBlockType.Expression => await GetExpectedExpressionBlockType( scriptBlock, props, scriptService, screenId ).ConfigureAwait( false ),
				_ => new( null, PrimitiveType.Undefined, null )
			};
		}

		/// <summary>
		/// PI, E and random are always Float. The listed two-input functions combine Input1 and
		/// Input2. Cast reads its target type. Every other expression name is treated as a
		/// single-input function whose type is that of its Input operand.
		/// </summary>
		private static async Task<TypeValidationResult> GetExpectedExpressionBlockType(
			ScriptBlock scriptBlock,
			FunctionParameter props,
			IScriptService scriptService,
			Guid screenId
		)
		{
			return scriptBlock.ScriptTypeName switch
			{
				"cast" => GetCastExpressionTypeWithErrorInfo( scriptBlock ),
				"PI" => new( PropertyTypeMapper.ToDisplayName( PrimitiveType.Float ), PrimitiveType.Float, null ),
				"random" => new( PropertyTypeMapper.ToDisplayName( PrimitiveType.Float ), PrimitiveType.Float, null ),
				"E" => new( PropertyTypeMapper.ToDisplayName( PrimitiveType.Float ), PrimitiveType.Float, null ),
				"IEEEremainder" => await GetBinaryOperatorBlockTypeAsync( scriptBlock, props, scriptService, "Input1", "Input2", screenId ).ConfigureAwait( false ),
				"atan2" => await GetBinaryOperatorBlockTypeAsync( scriptBlock, props, scriptService, "Input1", "Input2", screenId ).ConfigureAwait( false ),
				"max" => await GetBinaryOperatorBlockTypeAsync( scriptBlock, props, scriptService, "Input1", "Input2", screenId ).ConfigureAwait( false ),
				"min" => await GetBinaryOperatorBlockTypeAsync( scriptBlock, props, scriptService, "Input1", "Input2", screenId ).ConfigureAwait( false ),
				"pow" => await GetBinaryOperatorBlockTypeAsync( scriptBlock, props, scriptService, "Input1", "Input2", screenId ).ConfigureAwait( false ),
				_ => await GetSingleOperatorBlockTypeAsync( scriptBlock, props, scriptService, "Input", screenId ).ConfigureAwait( false )
			};
		}

		private static TypeValidationResult GetCastExpressionTypeWithErrorInfo( PropertyObject scriptBlock )
		{
			// The cast type is parsed case-insensitively. For example, "string" becomes
			// VariableTypes.String and is reported as "String". A missing or unparseable name
			// gives Undefined with no error.
			if( !scriptBlock.TryGetValue<string>( "CastDataType", out string castDataType ) ||
				!Enum.TryParse<VariableTypes>( castDataType, ignoreCase: true, out VariableTypes result ) )
			{
				return new( null, PrimitiveType.Undefined, null );
			}

			PrimitiveType outputType = PropertyTypeMapper.ToPrimitiveType( result );

			return new( result.ToString(), outputType, null );
		}

		/// <summary>
		/// Variable and LocalVariable read their type from DataType, and Recipe reads it from
		/// VariableType. Any other value block is typed through its binding source.
		/// </summary>
		private static async Task<TypeValidationResult> GetValueBlockTypeWithErrorInfoAsync( ScriptBlock scriptBlock, FunctionParameter props )
		{
			switch( scriptBlock.ScriptTypeName )
			{
				case "Constant":
					return GetConstantTypeWithErrorInfo( scriptBlock );
				case "Variable":
					return await ValidatePropertyInfoType( scriptBlock, props, "DataType" ).ConfigureAwait( false );
				case "LocalVariable":
					return await ValidatePropertyInfoType( scriptBlock, props, "DataType" ).ConfigureAwait( false );
				case "Recipe":
					return await ValidatePropertyInfoType( scriptBlock, props, "VariableType" ).ConfigureAwait( false );
				case "LanguageTextId":
					// Strings are reported as UserDefinedString, the same mapping the Constant
					// "String" type uses.
					return new( VariableTypes.String.ToString(), PrimitiveType.UserDefinedString, null );
				default:
					return GetBindingSourceTypeWithErrorInfo( scriptBlock );
			}
		}

		private static TypeValidationResult GetConstantTypeWithErrorInfo( PropertyObject scriptBlock )
		{
			if( !scriptBlock.TryGetValue<string>( "DataType", out string constantType ) )
			{
				return new( null, PrimitiveType.Undefined, null );
			}
			// The display name stays the raw constant type string; only the primitive type is
			// mapped.
			PrimitiveType primitiveType = GetPrimitiveTypeEquivalentOfConstantBlockType( constantType );
			return new( constantType, primitiveType, null );
		}

		private static PrimitiveType GetPrimitiveTypeEquivalentOfConstantBlockType( string constantType )
		{
			// Matching is exact and case-sensitive. Time and TimeOfDay both map to TimeOnly,
			// Address maps to UserDefinedInt, and unknown names map to Undefined.
			return constantType switch
			{
				"Int" => PrimitiveType.Int32,
				"Bool" => PrimitiveType.Bool,
				"String" => PrimitiveType.UserDefinedString,
				"Float" => PrimitiveType.Float,
				"DateAndTime" => PrimitiveType.DateAndTime,
				"Time" => PrimitiveType.TimeOnly,
				"Date" => PrimitiveType.Date,
				"TimeOfDay" => PrimitiveType.TimeOnly,
				"Address" => PrimitiveType.UserDefinedInt,
				_ => PrimitiveType.Undefined
			};
		}

		private static TypeValidationResult GetBindingSourceTypeWithErrorInfo( ScriptBlock scriptBlock )
		{
			string propName = CodeGeneratorHelper.GetValueBlockSourcePropertyName( scriptBlock.ScriptTypeName );

			if( !scriptBlock.TryGetValue<BindingValue>( propName, out BindingValue bind ) || bind.IsUndefined )
			{
				return new( null, PrimitiveType.Undefined, null );
			}

			BindingSource sourceBindingSource = BindingValidationHelper.TryGetPrimarySource( bind, out bool isValid );

			// A missing source or an empty property name leaves the type unknown rather than
			// raising an error.
			if( sourceBindingSource == null || string.IsNullOrEmpty( sourceBindingSource.PropertyFullName ) )
			{
				return new( null, PrimitiveType.Undefined, null );
			}
			var propertyDef = PropertyHelper.PropertyDefinitionStore.GetPropertyDefinition( sourceBindingSource.ObjectType, sourceBindingSource.SubType, sourceBindingSource.PropertyFullName );
			if( propertyDef == null )
			{
				return new( null, PrimitiveType.Undefined, null );
			}

			PrimitiveType primitiveType = PropertyTypes.TryConvertToPrimitiveType( propertyDef.PropertyType, PropertyHelper.EnumDefinitionStore );

			// The display name is derived from the primitive type, so it can differ from the
			// property's own type name.
			return new( PropertyTypeMapper.ToDisplayName( primitiveType ), primitiveType, null );
		}

		/// <summary>
		/// Comparison and logical conditions always yield Bool. A Math block combines its two
		/// operands. Not reports whatever type its single operand has.
		/// </summary>
		private static async Task<TypeValidationResult> GetLogicBlockTypeAsync( ScriptBlock scriptBlock, FunctionParameter props, IScriptService scriptService, Guid screenId )
		{
			return scriptBlock.ScriptTypeName switch
			{
				"ComparisonCondition" => new( VariableTypes.Bool.ToString(), PrimitiveType.Bool, null ),
				"LogicalCondition" => new( VariableTypes.Bool.ToString(), PrimitiveType.Bool, null ),
				"Math" => await GetBinaryOperatorBlockTypeAsync( scriptBlock, props, scriptService, "LeftOperand", "RightOperand", screenId ).ConfigureAwait( false ),
				"Not" => await GetSingleOperatorBlockTypeAsync( scriptBlock, props, scriptService, "Operand", screenId ).ConfigureAwait( false ),
				_ => new( null, PrimitiveType.Undefined, null )
			};
		}

		private static async Task<TypeValidationResult> GetSingleOperatorBlockTypeAsync( ScriptBlock scriptBlock, FunctionParameter props, IScriptService scriptService, string operandProperty, Guid screenId )
		{
			// The operand's result is returned unchanged, error included. A missing operand gives
			// Undefined with no error.
			var operandBlock = await scriptService.GetScriptObjectPropertyValueAsync( scriptBlock, operandProperty ).ConfigureAwait( false );

			return operandBlock != null
				? await GetScriptBlockTypeWithErrorInfoAsync( operandBlock, props, screenId ).ConfigureAwait( false )
				: new( null, PrimitiveType.Undefined, null );
		}


		/// <summary>
		/// Types a two-operand block and returns null when the combination is acceptable. If either
		/// operand is missing, the type is Undefined with no error. An error found inside either
		/// operand is returned first, left before right.
		/// </summary>
		private static async Task<TypeValidationResult> GetBinaryOperatorBlockTypeAsync( ScriptBlock scriptBlock,
			FunctionParameter props,
			IScriptService scriptService,
			string leftOperandProperty,
			string rightOperandProperty,
			Guid screenId )
		{
			var leftOperandBlock = await scriptService.GetScriptObjectPropertyValueAsync( scriptBlock, leftOperandProperty ).ConfigureAwait( false );
			var rightOperandBlock = await scriptService.GetScriptObjectPropertyValueAsync( scriptBlock, rightOperandProperty ).ConfigureAwait( false );

			if( leftOperandBlock == null || rightOperandBlock == null )
			{
				return new( null, PrimitiveType.Undefined, null );
			}

			// Each operand's list of type names it accepts is worked out before the operands' own
			// types are read.
			var leftOperandPrimitiveTypesToVerify = await GetPrimitiveTypesToVerifyAnyTypeAsync( leftOperandBlock, props, scriptService, screenId ).ConfigureAwait( false );
			var rightOperandPrimitiveTypesToVerify = await GetPrimitiveTypesToVerifyAnyTypeAsync( rightOperandBlock, props, scriptService, screenId ).ConfigureAwait( false );

			// A nested binary block that passed returns null, and this turns it into Undefined.
			// For example, (a + b) * "x" is then decided by the other operand alone.
			var leftOperandType = await GetScriptBlockTypeWithErrorInfoAsync( leftOperandBlock, props, screenId ).ConfigureAwait( false )
				?? new TypeValidationResult( null, PrimitiveType.Undefined, null );

			if( leftOperandType?.ErrorInfo != null )
			{
				return leftOperandType;
			}

			var rightOperandType = await GetScriptBlockTypeWithErrorInfoAsync( rightOperandBlock, props, screenId ).ConfigureAwait( false )
				?? new TypeValidationResult( null, PrimitiveType.Undefined, null );
			if( rightOperandType?.ErrorInfo != null )
			{
				return rightOperandType;
			}

			// Only type names that both operands accept remain. For example, with left Int and
			// right String, the left operand accepts every numeric name and the right accepts only
			// "String", so the intersection is empty.
			leftOperandPrimitiveTypesToVerify =
				leftOperandPrimitiveTypesToVerify.ToList().Intersect( rightOperandPrimitiveTypesToVerify ).ToList();

			string blockType;

			// When one side is unknown, the other side's name decides. For example, left Undefined
			// with right "String" gives "String". The left operand accepts all names, so the
			// intersection is ["String"] and there is no error.
			if( leftOperandType.PrimitiveType == PrimitiveType.Undefined )
			{
				blockType = rightOperandType.DisplayName;
			}
			else if( rightOperandType.PrimitiveType == PrimitiveType.Undefined )
			{
				blockType = leftOperandType.DisplayName;
			}
			else
			{
				// Otherwise the operand whose type ranks higher when converted wins; on a tie the
				// left name is kept.
				blockType = PropertyTypeMapper.ConvertVariableTypeToPrimitiveType( leftOperandType.DisplayName ) < PropertyTypeMapper.ConvertVariableTypeToPrimitiveType( rightOperandType.DisplayName ) ? rightOperandType.DisplayName : leftOperandType.DisplayName;
			}

			switch( blockType )
			{
				// Both operands are unknown, so no type can be reported and no error is raised.
				case null:
					//else no error and return null type 
					return new( blockType, PrimitiveType.Undefined, null );
				// This match is exact and case-sensitive, unlike the Any checks elsewhere in this
				// code.
				case "Any":
					//no error
					return null;
				default:
					{
						// The result passes only if both operands accept its type name. The
						// intersection compares names with ordinary case-sensitive string
						// equality.
						if( leftOperandPrimitiveTypesToVerify.Contains( blockType ) )
						{
							//no error
							return null;
						}
					}
					break;
			}


			// Both display names are localized into the error metadata so the message can show the
			// mismatched operand types.
			return new( blockType, PrimitiveType.Undefined, new ErrorInfo()
			{
				ErrorLevel = ErrorLevel.Error,
				ErrorMessageKey = "BUILD_ERROR_MESSAGE_INVALID_MATH_OPERATION",
				Metadata = new Dictionary<string, object>()
				{
					{  "LeftOperandType", MultiLingualHelper.GetMultiLingualText(leftOperandType.DisplayName) },
					{ "RightOperandType", MultiLingualHelper.GetMultiLingualText(rightOperandType.DisplayName) }
				}
			} );
		}

		/// <summary>
		/// Type names an operand accepts in a math block. An operand of type Any, or one whose type
		/// cannot be worked out yet, accepts every type; a numeric operand accepts every numeric
		/// type, so integers and floats mix; any other operand accepts only its own type.
		/// </summary>
		private static async Task<List<string>> GetPrimitiveTypesToVerifyAnyTypeAsync( ScriptBlock operandBlock, FunctionParameter props, IScriptService scriptService, Guid screenId )
		{
			var operandType = await GetScriptBlockTypeWithErrorInfoAsync( operandBlock, props, screenId ).ConfigureAwait( false );
			// The names of all VariableTypes members make up the full set of type names an operand
			// may accept.
			string[] allTypeNames = Enum.GetNames( typeof( VariableTypes ) );

			if( operandType?.DisplayName == null || operandType.DisplayName.Equals( VariableTypes.Any.ToString(), StringComparison.OrdinalIgnoreCase ) )
			{
				return allTypeNames.ToList();
			}

			if( IsNumericTypeName( operandType.DisplayName ) )
			{
				return allTypeNames.Where( IsNumericTypeName ).ToList();
			}

			// For example, a String operand accepts only "String", so it can combine only with
			// another String or with an unknown or Any operand.
			return new List<string> { operandType.DisplayName };
		}

		/// <summary>
		/// Type names are matched case-insensitively, so "Int" and "INT" are both numeric.
		/// </summary>
		private static bool IsNumericTypeName( string typeName )
		{
			// The name is upper-cased before all three checks. Double is compared by its
			// upper-cased enum name.
			string upperName = typeName.ToUpperInvariant();
			return PropertyTypeMapper.IsNumericType( upperName )
				|| upperName == PropertyTypeMapper.Float
				|| upperName == nameof( VariableTypes.Double ).ToUpperInvariant();
		}

		/// <summary>
		/// Returns null, a single ErrorInfo, or a list of errors from the indirect-element check.
		/// Without a SubType nothing is checked. A missing binding, or one with no sources, is
		/// reported as NOTSELECTEDOBJECT with the subtype as its parameter. An undefined binding
		/// passes.
		/// </summary>
		private static async Task<object> ValidateVariableIndirectBindingInternalAsync( FunctionParameter props )
		{
			string propertyName = props.PropertyToBeValidated.PropertyFullName;
			if( !props.PropertyValues.TryGetPropertyValue<string>( "SubType", out string subType ) )
			{
				return null;
			}

			if( !props.PropertyValues.TryGetPropertyValue<BindingValue>( propertyName, out BindingValue value ) )
			{
				// Not specified
				return new ErrorInfo()
				{
					ErrorLevel = ErrorLevel.Error,
					ErrorMessageKey = "BUILD_ERROR_MESSAGE_NOTSELECTEDOBJECT",
					Metadata = new Dictionary<string, object>()
					{
						{ "Parameters", new List<string>() { subType} },
					}
				};
			}

			if( value.IsUndefined )
			{
				return null;
			}

			if( value.BindingSources == null || value.BindingSources.Count == 0 )
			{
				// Not specified
				return new ErrorInfo()
				{
					ErrorLevel = ErrorLevel.Error,
					ErrorMessageKey = "BUILD_ERROR_MESSAGE_NOTSELECTEDOBJECT",
					Metadata = new Dictionary<string, object>()
					{
						{ "Parameters", new List<string>() { subType} },
					}
				};
			}

			BindingSource bindingSource = BindingValidationHelper.TryGetPrimarySource( value, out bool isValid );

			// An invalid primary source ends validation quietly, before the null-source check. An
			// invalid binding therefore never reports UNDEFINEDSELECTION here.
			if( !isValid )
			{
				return null;
			}

			if( bindingSource == null )
			{
				return new ErrorInfo()
				{
					ErrorLevel = ErrorLevel.Error,
					ErrorMessageKey = "BUILD_ERROR_MESSAGE_UNDEFINEDSELECTION"
				};
			}

			ObjectType type = bindingSource.ObjectType;

			// When the primary source is an external variable, any internal Variable source in the
			// same binding is rejected. The error names Variable and that source's full object
			// name.
			if( type == ObjectType.ExternalVariable )
			{
                BindingSource variableBindingsource = value.BindingSources.FirstOrDefault( b => b.ObjectType == ObjectType.Variable );
				if( variableBindingsource != null )
				{
					return new ErrorInfo()
					{
						ErrorLevel = ErrorLevel.Error,
						ErrorMessageKey = "BUILD_ERROR_MESSAGE_INVALID_INDIRECT_ELEMENT_TYPE",
						Metadata = new Dictionary<string, object>()
						{
							{ "Parameters", new List<string>() { ObjectType.Variable.ToString(), variableBindingsource.ObjectFullName} },
						}
					};
				}
			}

			SyntaxParseResult parseResult;
			// The binding text is parsed into a script node that both following checks inspect.
			ScriptNode node = ExpressionHelper.GetScriptNodeByExpression( value.BindingText, out parseResult );
			// Only a Variable primary source gets the local-variable index check, and that check
			// runs before the general indirect-element check.
			if( type == ObjectType.Variable )
			{
				ErrorInfo errorInternal = ValidateForLocalVariableIndex( node );
				if( errorInternal != null )
				{
					return errorInternal;
				}
			}

			// When the indirect-element check reports errors, the whole list is returned.
			// Otherwise each binding source is checked on its own.
			if( ValidateIndirectElement( node, out IList<ErrorInfo> errors ) )
			{
				return errors;
			}
			else
			{
				return await GetIndividualBindingSourceError( props, value, bindingSource ).ConfigureAwait( false );
			}
		}

	}
}
