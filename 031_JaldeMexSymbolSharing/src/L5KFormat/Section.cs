/*
 * Represents one parsed section as a tree node that holds its parent, its child sections keyed by
 * a name made unique on insert, its attributes and its member lines. The constructor works out
 * where the attribute text starts, and SetLength turns an end index into a length measured from
 * that start. Attribute keys beginning with "Description" become per-language text, which can be
 * copied or synced into a MultiLanguageString. Dispose releases the whole subtree recursively.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace JaldeMex.SymbolSharing.L5KFormat
{
	public class Section : IDisposable
	{
		/// <summary>
		/// Appended, possibly more than once, to a child name already present in Children so that
		/// each key stays distinct.
		/// </summary>
		private const string DuplicatedEndChar = "&_";
		private int noNameCount = 0;
		private string _DefaultLanguage;

		public Section(string TheName, SectionType TheType, Section TheParent, int TheIndex, string DefaultLanguage, bool IgnoreNameLength = false)
		{
			this._DefaultLanguage = DefaultLanguage;
			this.Name = string.IsNullOrEmpty(TheName) ? TheType.ToString() : TheName;
			this.Type = TheType;
			this.Parent = TheParent;
			// Skips past the index, the name, the type word and two more characters, and
			// IgnoreNameLength uses -1 in place of the name. Example: index 0, name "Motor", type
			// TAG gives 0 + 5 + 3 + 2 = 10. A null or empty TheName counts as 0 here, even though
			// Name falls back to the type.
			this.AttributBeginIndex = (TheIndex + (IgnoreNameLength ? -1 : (TheName ?? string.Empty).Length) + TheType.ToString().Length + 2);
		}

		public string ResolvingName
		{
			get
			{
				// Strips every "&_" in the name, not only the trailing ones, so "Pump&_&_"
				// resolves to "Pump".
				if (this.Name.EndsWith(DuplicatedEndChar))
				{
					return this.Name.Replace(DuplicatedEndChar, string.Empty);
				}
				return this.Name;
			}
		}

		public SectionType Type { get; set; }
		public int AttributBeginIndex { get; set; }
		public int AttributLength { get; set; }
		public Dictionary<string, string> Attributes { get; set; }
		public List<SectionMember> Members { get; set; }
		public bool HasChildSections { get { return this.Children != null && this.Children.Count > 0; } }
		public bool HasMembers { get { return this.Members != null && this.Members.Count > 0; } }
		public Section Parent { get; set; }
		public Dictionary<string, Section> Children { get; set; }

		public bool IsCustomStringType
		{
			get
			{
				if (this.Attributes != null)
				{
					string value = string.Empty;
					if (this.Attributes.TryGetValue("FamilyType", out value) && value == "StringFamily")
					{
						return true;
					}
				}
				return false;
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
					// Each access builds a new dictionary, which is null without attributes and
					// empty when no key matches. Text after a colon in the key is the language,
					// and a key with no colon uses the default language; two keys for the same
					// language make Add throw.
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

		public void SetLength(int endIndex)
		{
			// Example: a begin index of 10 and an end index of 25 give a length of 15.
			this.AttributLength = endIndex - this.AttributBeginIndex;
		}

		internal void SetName(string name)
		{
			this.Name = name;
		}

		public void AddSection(Section TheSection)
		{
			if (this.Children == null)
			{
				this.Children = new Dictionary<string, Section>();
			}

			// noNameCount numbers unnamed children per parent, so the first becomes "$NoName1" and
			// the second "$NoName2".
			if (TheSection.Name == "$NoName")
			{
				noNameCount++;
				TheSection.Name += noNameCount.ToString();
			}

			if (!this.Children.ContainsKey(TheSection.Name))
			{
				this.Children.Add(TheSection.Name, TheSection);
			}
			else
			{
				// On a clash the existing child stays and the new one is renamed: a second "Pump"
				// becomes "Pump&_", a third "Pump&_&_".
				TheSection.Name += DuplicatedEndChar;
				while (this.Children.ContainsKey(TheSection.Name))
				{
					TheSection.Name += DuplicatedEndChar;
				}
				this.Children.Add(TheSection.Name, TheSection);
			}
		}

		public void AddSectionMember(string TheMemberStr, SectionMember.SectionMemberType TheType)
		{
			if (this.Members == null)
			{
				this.Members = new List<SectionMember>();
			}
			// The list is created even for an empty string, so Members stops being null while
			// HasMembers stays false.
			if (!string.IsNullOrEmpty(TheMemberStr))
			{
				this.Members.Add(new SectionMember(TheMemberStr, TheType, this, this._DefaultLanguage));
			}
		}

		public string GetSectionInfo()
		{
			string returnedValue = string.Empty;

			// Builds "TYPE Name (key := value, ...)"; numbered unnamed children print as plain
			// "$NoName", while "&_" suffixes are kept.
			returnedValue += string.Join(" ", new[]
			{
				this.Type.ToString(),
				this.Name.StartsWith("$NoName") ? "$NoName" : this.Name
			});

			if (this.Attributes != null && this.Attributes.Count > 0)
			{
				returnedValue += " (";
				foreach (var att in this.Attributes)
				{
					returnedValue += string.Join(" ", new[]
					{
						att.Key, ":=", att.Value
					}) + ", ";
				}
				// Drops the trailing ", " left after the last attribute.
				returnedValue = returnedValue.Substring(0, returnedValue.Length - 2);
				returnedValue += ")";
			}
			return returnedValue;
		}

		public void SetDescriptionTo(MultiLanguageString TheMultiLanguageString)
		{
			if (TheMultiLanguageString != null && this.Description != null)
			{
				foreach (var desc in this.Description)
				{
					TheMultiLanguageString.AddString(desc.Value, desc.Key);
				}
			}
		}

		public void UpdateDescriptionTo(MultiLanguageString TheMultiLanguageString)
		{
			if (this.Description != null)
			{
				// With attributes but no description key the target is cleared; otherwise each
				// language is set and any language this section lacks is removed from the target.
				if (this.Description.Count == 0 && TheMultiLanguageString.Count > 0)
				{
					TheMultiLanguageString.DeleteAll();
					return;
				}
				List<string> langs = new List<string>();
				foreach (var desc in this.Description)
				{
					TheMultiLanguageString.SetString(desc.Value, desc.Key);
					langs.Add(desc.Key);
				}

				foreach (var lang in TheMultiLanguageString.Languages)
				{
					if (!langs.Contains(lang))
					{
						TheMultiLanguageString.RemoveLanguage(lang);
					}
				}
				langs.Clear();
				langs = null;
			}
			else
			{
				if (TheMultiLanguageString.Count > 0)
				{
					TheMultiLanguageString.DeleteAll();
				}
			}
		}

		public void Dispose()
		{
			if (this.HasChildSections)
			{
				foreach (Section s in this.Children.Values)
				{
					s.Dispose();
				}

				this.Children.Clear();
				this.Children = null;
			}

			if (this.Attributes != null)
			{
				this.Attributes.Clear();
				this.Attributes = null;
			}

			if (this.HasMembers)
			{
				this.Members.Clear();
				this.Members = null;
			}
		}

		private string Name { get; set; }
	}
}
