/*
 * Token kinds for highlighting. ClosedBracket is an alias of CloseBracket (2). Identifier is
 * TypeSpecifier + 1, which is 14.
 */
namespace Domain.Core.Intellisense;

public enum SimpleTokenType
{
    None = 0,

    OpenBracket = 1,

    CloseBracket = 2,

    StringLiteral = 3,

    NumericLiteral = 4,

    BooleanLiteral = 5,

    Type = 6,

    InvalidType = 7,

    IdentifierToken = 8,

    MemberAccessToken = 9,
    BoolLiteral,
    Keyword,
    NumberLiteral,
    TypeSpecifier,
    ClosedBracket = CloseBracket,
    Identifier = TypeSpecifier + 1,
    DefinedIdentifier,
    ReservedWord,
    Invalid
}
