/*
 * Parses one member line of a section with a regular expression chosen by member kind, splitting
 * it into name, type, alias, value and a parenthesised attribute list that L5KFile.GetAttributes
 * turns into a dictionary. Array bounds written after the name are moved onto the type name. The
 * attributes then feed the access mode, the hidden flag and the per-language description, and
 * GetNewFutureSymbol copies all of these into a FutureSymbol.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace JaldeMex.SymbolSharing.L5KFormat
{
	public class SectionMember
	{
		public enum SectionMemberType
		{
			DataTypeMember,
			AddOnParamMember,
			TagMember
		}

		/// <summary>
		/// Matches a type word, then a name that may carry brackets, an optional word followed by
		/// ": number", and an optional parenthesised attribute list.
		/// </summary>
		private const string RegexPattern_DataTypeMember = @"^(?<type>\w+)\s+(?<name>[_\[\]\w]+)(\s+\w+\s+:\s+\d+)?(\s+\((?<prop>(.|\n)+)\))?";
		private const string RegexPattern_AddOnParamMember = @"^(?<name>[_\w]+)\s+:\s+(?<type>[:,_\[\]\w]+)(\s+\((?<prop>(.|\n)+)\))*";
		/// <summary>
		/// Matches "name : type" or "name OF alias", then an optional parenthesised list and an
		/// optional ":=" value of digits, brackets and commas; the alias group is filled only in
		/// the OF form.
		/// </summary>
		private const string RegexPattern_TagMember = @"^(?<name>[^\s]+)\s+(:\s+(?<type>[,\[\]\d\w]+)|OF\s+(?<alias>[^\s]+))(\s+\((?<prop>(.|\n)+)\))?(\s+:=\s+(?<value>[\[\],\d]+))?";

		private string regexPattern_Member;
		private string _DefaultLanguage;

		public SectionMember(string TheMemberString, SectionMemberType TheType, Section TheParentSection, string DefaultLanguage)
		{
			this._DefaultLanguage = DefaultLanguage;
			if (!string.IsNullOrEmpty(TheMemberString))
			{
				this.regexPattern_Member = this.GetRegExPattern(TheType);
				Match regMember = Regex.Match(TheMemberString, this.regexPattern_Member);
				// A length of 0 means no match, and then every property keeps its default,
				// including a null ParentSection.
				if (regMember.Length > 0)
				{
					this.HasAttributes = true;
					this.Name = regMember.Groups["name"].Value;
					this.TypeName = regMember.Groups["type"].Value;
					int squareBracketStartIndex = this.Name.IndexOf('[');
					// Example: "DINT Values[10]" gives the name "Values[10]", which becomes Name
					// "Values" and TypeName "DINT[10]"; a bracket at position 0 is left in the
					// name.
					if (squareBracketStartIndex > 0 && this.Name.IndexOf(']') > squareBracketStartIndex)
					{
						this.TypeName += this.Name.Substring(squareBracketStartIndex);
						this.Name = this.Name.Substring(0, squareBracketStartIndex);
					}
					string attributesStr = regMember.Groups["prop"].Value;
					this.AliasName = regMember.Groups["alias"].Value;
					this.Value = regMember.Groups["value"].Value;
					this.ParentSection = TheParentSection;
					if (!string.IsNullOrEmpty(attributesStr))
					{
						this.Attributes = L5KFile.GetAttributes(attributesStr);
					}
				}
			}
		}

		public string Name { get; set; }
		public string TypeName { get; set; }
		public string AliasName { get; set; }
		public string Value { get; set; }
		public bool HasAttributes { get; set; }
		public bool IsAlias { get { return !string.IsNullOrEmpty(this.AliasName); } }
		public Section ParentSection { get; set; }
		public Dictionary<string, string> Attributes { get; set; }

		public AccessMode AccessMode
		{
			get
			{
				if (this.Attributes != null)
				{
					string value = string.Empty;
					if (this.Attributes.TryGetValue("ExternalAccess", out value))
					{
						return Module.UserAccessToAccessMode(value);
					}
				}
				return AccessMode.NONE;
			}
		}
		public Dictionary<string, string> Description
		{
			get
			{
				Dictionary<string, string> retVal = null;
				if (this.Attributes != null)
				{
					retVal = new Dictionary<string, string>();
					List<string> desc = this.Attributes.Keys.Where(k => k.StartsWith("Description")).ToList();
					if (desc.Count > 0)
					{
						foreach (string d in desc)
						{
							string description = this.Attributes[d];
							int colonIndex = d.IndexOf(":");
							if (description.Contains("$"))
							{
								description = L5KUtils.ExpendDescription(description);
							}

							if (colonIndex > 0)
							{
								string lang = d.Substring(colonIndex + 1);
								retVal.Add(lang, description);
							}
							else
							{
								retVal.Add(this._DefaultLanguage, description);
							}
						}
					}
					desc.Clear();
					desc = null;
				}
				return retVal;
			}
		}

		public bool IsHidden
		{
			get
			{
				if (this.Attributes != null)
				{
					string value = string.Empty;
					if (this.Attributes.TryGetValue("Hidden", out value) && value == "1")
					{
						return true;
					}
				}
				return false;
			}
		}

		public FutureSymbol GetNewFutureSymbol(string TheModuleName, bool isAlias, L5KModule TheL5KModule = null)
		{
			FutureSymbol retVal = new FutureSymbol()
			{
				SymbolName = this.Name,
				DataTypeName = isAlias ? this.AliasName : this.TypeName,
				AccessMode = this.AccessMode,
				IsSubSectionSymbol = this.ParentSection.Type == SectionType.PROGRAM,
				SymbolDefinition = this,
				Module = TheL5KModule,
				Description = this.Description,
				IsAlias = isAlias
			};
			return retVal;
		}

		public void SetDescriptionTo(MultiLanguageString MultiLanguageString)
		{
			if (this.Description!=null)
			{
				foreach (var desc in this.Description)
				{
					MultiLanguageString.AddString(desc.Value, desc.Key);
				}
			}
		}

		private string GetRegExPattern(SectionMemberType TheType)
		{
			switch (TheType)
			{
				case SectionMemberType.DataTypeMember:
					return RegexPattern_DataTypeMember;
				case SectionMemberType.AddOnParamMember:
					return RegexPattern_AddOnParamMember;
				case SectionMemberType.TagMember:
				// Any other value falls back to the tag pattern.
				default:
					return RegexPattern_TagMember;
			}
		}
	}
}
