using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;

namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// Class to handle multilanguage prperty.
    /// Dictionnary encapsulation
    /// WARNING: The assiociated UI must be updated for defaul langauge via the property DefaultUsedLanguage
    /// </summary>
    [DataContract(
        Name = "MultiLanguageString",
        Namespace = "http://jaldemex.com/SSB")]
    public class MultiLanguageString : IDisposable, IExtensibleDataObject
    {


        #region fields and embedded class


        /// <summary>
        /// array string entry
        /// </summary>
        List<StringEntry> _Strings;

        /// <summary>
        /// Internal extension 
        /// </summary>
        private ExtensionDataObject _ExtensionDataField;

        /// <summary>
        /// A value associated with its language code
        /// </summary>
        private struct StringEntry
        {
            /// <summary>
            /// Value may be any string here; only the public setters reject empty values.
            /// </summary>
            public string LanguageCode;
            public string Value;

            public StringEntry(string ForLanguage, string WithValue)
            {
                LanguageCode = ForLanguage;
                Value = WithValue;
            }

            public override bool Equals(object obj)
            {
                // Casting throws for a null or a non StringEntry argument.
                return Equals((StringEntry)obj);
            }

            public bool Equals(StringEntry obj)
            {
                return LanguageCode == obj.LanguageCode && Value == obj.Value;
            }

            public override int GetHashCode()
            {
                int hash = -396614724;
                // base.GetHashCode on a struct already hashes its fields, so that term repeats the
                // field hashes.
                hash = hash * -1521134295 + base.GetHashCode();
                hash = hash * -1521134295 + EqualityComparer<string>.Default.GetHashCode(LanguageCode);
                hash = hash * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Value);
                return hash;
            }
        }


        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="MultiLanguageString"/> class.
        /// </summary>
        /// 
        public MultiLanguageString(int WishedCapacity = 1)
        {
            _Strings = new List<StringEntry>(WishedCapacity);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="JaldeMex.SymbolSharing.MultiLanguageString"/> class.
        /// </summary>
        /// <param name="Value">The value.</param>
        /// <param name="Language">The language.</param>
        public MultiLanguageString(string Value, string Language)
        {
            _Strings = new List<StringEntry>(1);
            SetString(Value, Language);
        }

        #region IExtensibleDataObject members

        /// <summary>
        /// Gets or sets an instance of an <see cref="ExtensionDataObject" />
        /// object that contains data versioning and extensibility information.
        /// </summary>
        /// <returns>
        /// The extension data contained in the class.
        /// </returns>
        public ExtensionDataObject ExtensionData
        {
            get
            {
                return this._ExtensionDataField;
            }
            set
            {
                this._ExtensionDataField = value;
            }
        }

        #endregion

        /// <summary>
        /// Gets the default used language in case of <code>Value</code> us called without LanguageCode.
        /// WARNING: The assiociated UI must be updated when using EN property
        /// </summary>
        /// <value>The used language.</value>
        public string DefaultUsedLanguage
        {
            get
            {
                if (_Strings.Count == 0)
                {
                    // Dedault OS Language
                    return CultureInfo.CurrentUICulture.Name;
                }

                // Try return EN if it exists
                if (ContainsKey("en"))
                {
                    return "en";
                }

                // Else return language of first element of array
                return _Strings[0].LanguageCode;
            }
        }

        /// <summary>
        /// Gets the number of strings
        /// </summary>
        /// <returns>The count.</returns>
        public int Count
        {
            get
            {
                return _Strings.Count;
            }
        }

        /// <summary>
        /// Gets the first value.
        /// </summary>
        /// <value>The first value.</value>
        public string FirstValue
        {
            get
            {
                if (_Strings.Count > 0)
                {
                    return _Strings[0].Value;
                }
                // Else
                return null;
            }
        }

        /// <summary>
        /// Gets a value
        /// </summary>
        /// <param name="LanguageCode">The Language Code.</param>
        /// <returns>The associtaed value</returns>
        /// <exception cref="ArgumentNullException">
        /// Language cannot be null
        /// or
        /// value cannot be null</exception>
        public string this[string LanguageCode]
        {
            get
            {
                // bad argument
                if (string.IsNullOrEmpty(LanguageCode))
                {
                    // The message is passed as the parameter name, since this overload takes only
                    // the name.
                    throw new ArgumentNullException("Language cannot be null");
                }

                foreach (StringEntry p in _Strings)
                {
                    if (p.LanguageCode == LanguageCode)
                    {
                        return p.Value;
                    }
                }
                return null;
            }
            set
            {

                if (string.IsNullOrEmpty(LanguageCode))
                {
                    throw new ArgumentNullException("Language cannot be null");
                }

                // The setter rejects empty values, so it cannot remove a language; SetString with
                // an empty value does that.
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentNullException("value cannot be null");
                }

                // check for LanguageCode existance
                int i = 0;
                int ind = -1;
                foreach (StringEntry p in _Strings)
                {
                    if (p.LanguageCode == LanguageCode)
                    {
                        ind = i;
                        break;
                    }
                    i++;
                }

                if (ind >= 0)
                {
                    // Assigning the same value raises no OnModified.
                    if (this._Strings[ind].Value != value)
                    {
                        // Just change value no dictionnary left
                        this._Strings[ind] = new StringEntry(LanguageCode, value);
                        if (OnModified != null)
                        {
                            OnModified();
                        }
                    }
                }
                else
                {
                    // Add new string to dictionary
                    this.Add(LanguageCode, value);
                    if (OnModified != null)
                    {
                        OnModified();
                    }
                }
            }
        }

        #region serialization properties

        /// <summary>
        /// Gets the languages as an array.
        /// </summary>
        /// <value>The languages.</value>
        [DataMember(Name = "Languages", IsRequired = true, Order = 0)]
        public string[] Languages
        {
            get
            {
                string[] aResult = new string[_Strings.Count];
                for (int t = 0; t < _Strings.Count; t++)
                {
                    aResult[t] = _Strings[t].LanguageCode;
                }
                return aResult;
            }
            private set
            {
                _Strings = new List<StringEntry>(value == null ? 1 : value.Length);
                if (value != null)
                {
                    foreach (string s in value)
                    {
                        _Strings.Add(new StringEntry(s, null));
                    }
                }
            }
        }

        /// <summary>
        /// Gets the values as an array.
        /// </summary>
        /// <value>The values.</value>
        [DataMember(Name = "Values", IsRequired = true, Order = 1)]
        public string[] Values
        {
            get
            {
                string[] aResult = new string[_Strings.Count];
                for (int t = 0; t < _Strings.Count; t++)
                {
                    aResult[t] = _Strings[t].Value;
                }
                return aResult;
            }
            private set
            {
                if (_Strings == null)
                {
                    _Strings = new List<StringEntry>(1);
                }
                for (int t = 0; value != null && t < value.Length && t < _Strings.Count; t++)
                {
                    _Strings[t] = new StringEntry(_Strings[t].LanguageCode, value[t]);
                }
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Converts to a string
        /// </summary>
        /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
        public override string ToString()
        {
            if (this._Strings.Count > 0)
            {
                return this.FirstValue;
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance. If cannot resolve first culture UI cu
        /// </summary>
        /// <param name="TheCulture">The culture.</param>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">TheCulture</exception>
        public string ToString(CultureInfo TheCulture)
        {
            //Bad argument
            if (TheCulture == null)
            {
                throw new ArgumentNullException("TheCulture");
            }

            object OResult = this[TheCulture.Name];
            if (OResult != null)
            {
                return OResult.ToString();
            }

            // try find the parent culture

            OResult = string.IsNullOrEmpty(TheCulture.Parent.Name) ? null : this[TheCulture.Parent.Name];
            if (OResult != null)
            {
                return OResult.ToString();
            }

            // cannot find suitable string
            return string.Empty;

        }

        public string ToString(string TheLanguageCode, bool UsesDefaultLanguageIfEmpty = false)
        {

            // Bad argument
            if (string.IsNullOrEmpty(TheLanguageCode))
            {
                throw new ArgumentNullException("TheLanguageCode");
            }

            // try to find the exact language code
            object OResult = this[TheLanguageCode];
            if (OResult != null)
            {
                return OResult.ToString();
            }

            // try to find the parent culture for the languageCode
            CultureInfo ctInfo = new CultureInfo(TheLanguageCode);

            OResult = string.IsNullOrEmpty(ctInfo.Parent.Name) ? null : this[ctInfo.Parent.Name];
            if (OResult != null)
            {
                return OResult.ToString();
            }

            // cannot find suitable string

            if (UsesDefaultLanguageIfEmpty == true)
            {
                if (_Strings.Count > 0)
                {
                    return this.FirstValue;
                }
                return string.Empty;
            }


            return string.Empty;

        }


        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode()
        {
            // XOR ignores order, so lists holding the same pairs in another order hash alike while
            // Equals, which compares by position, says they differ.
            int hash = _Strings.Count;

            string[] Languages = this.Languages;
            string[] Values = this.Values;

            foreach (string s in Languages)
            {
                // Throws if a language or value is null, which AddString allows.
                hash ^= s.GetHashCode();
            }
            foreach (string s in Values)
            {
                hash ^= s.GetHashCode();
            }
            return (hash);
        }

        /// <summary>
        /// Determines whether the specified <see cref="JaldeMex.SymbolSharing.MultiLanguageString" /> is equal to this instance.
        /// </summary>
        /// <param name="With">The with.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="JaldeMex.SymbolSharing.MultiLanguageString" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(MultiLanguageString With)
        {
            if (With == null)
            {
                return false;
            }

            // quick number of elements check
            if (_Strings.Count != With._Strings.Count)
            {
                return false;
            }

            // Check that each entry is the same
            for (int i = 0; i < _Strings.Count; i++)
            {
                bool bResult = _Strings[i].Equals(With._Strings[i]);
                if (bResult == false)
                {
                    return false;
                }

            }
            // Check also the language code
            for (int i = 0; i < _Strings.Count; i++)
            {
                string sKey1 = _Strings[i].LanguageCode;
                string sKey2 = With._Strings[i].LanguageCode;
                bool bResult = sKey1 == sKey2;

                if (bResult == false)
                {
                    return false;
                }
            }

            // Here we are Equal
            return true;
        }

        /// <summary>
        /// Sets the string value for the given language code.
        /// </summary>
        /// <param name="Value">The value.</param>
        /// <param name="Language">The language.</param>
        /// <exception cref="ArgumentNullException">Language cannot be null</exception>
        public void SetString(string Value, string Language)
        {


            bool bHaveBeenModified = false;

            // bad argument

            if (string.IsNullOrEmpty(Language))
            {
                throw new ArgumentNullException("Language cannot be null");
            }

            // find language code
            int index = this.IndexOfLanguage(Language);
            if (index >= 0)
            {
                // An empty value deletes the existing language rather than storing an empty
                // string.
                if (string.IsNullOrEmpty(Value))
                {
                    // delete the string
                    _Strings.RemoveAt(index);
                    bHaveBeenModified = true;
                }
                else if (Value.Equals(_Strings[index].Value) == false)
                {
                    _Strings[index] = new StringEntry(Language, Value);
                    bHaveBeenModified = true;
                }
            }
            else
            {
                if (string.IsNullOrEmpty(Value))
                {
                    throw new ArgumentNullException("Try to set an empty String for a non existing language");
                }
                // add it
                Add(Language, Value);
                bHaveBeenModified = true;
            }
            if (bHaveBeenModified == true)
            {
                if (OnModified != null)
                {
                    OnModified();
                }
            }
        }

        /// <summary>
        /// Concatenates the specified value for the given language code.
        /// </summary>
        /// <param name="Value">The value.</param>
        /// <param name="Language">The language.</param>
        /// <exception cref="ArgumentNullException">Language cannot be null</exception>
        /// <exception cref="SymbolsSharingException">Try to add an empty String for a non existing language</exception>
        public void Concatenate(string Value, string Language)
        {

            // Empty input returns early, so the empty check further down never fires.
            if (string.IsNullOrEmpty(Value))
           {
                return;
            }

            if (string.IsNullOrEmpty(Language))
            {
                throw new ArgumentNullException("Language cannot be null");
            }

            string sString = this[Language];
            if (sString != null)
            {
                // The indexer setter already raises OnModified, so this path raises it twice.
                this[Language] = sString + Value;
            }
            else
            {
                if (string.IsNullOrEmpty(Value))
                {
                    throw new SymbolsSharingException("Try to add an empty String for a non existing language");
                }

                // add it
                Add(Language, Value);
            }
            if (OnModified != null)
            {
                OnModified();
            }
        }

        /// <summary>
        /// Adds the string value to a new language code. If the language code already exists
        /// a SymbolsSharingException is thrown.
        /// </summary>
        /// <param name="Value">The value.</param>
        /// <param name="Language">The language.</param>
        /// <exception cref="ArgumentNullException">
        /// Language cannot be null
        /// or
        /// Value cannot be null
        /// </exception>
        /// <exception cref="SymbolsSharingException">A value already exists for this Language</exception>
        public void AddString(string Value, string Language)
        {
            if (Language == null)
            {
                throw new ArgumentNullException("Language cannot be null");
            }
            if (Value == null)
            {
                throw new ArgumentNullException("Value cannot be null");
            }
            int index = this.IndexOfLanguage(Language);
            if (index == -1)
            {
                this.Add(Language, Value);
                if (OnModified != null)
                {
                    OnModified();
                }
            }
            else
            {
                throw new SymbolsSharingException("A value already exists for this Language");
            }
        }

        /// <summary>
        /// Permit to delete a value associated with the given language code
        /// </summary>
        /// <param name="Language">The language.</param>
        /// <exception cref="ArgumentNullException">Language cannot be null</exception>
        public void RemoveLanguage(string Language)
        {
            // bad argument
            if (string.IsNullOrEmpty(Language))
            {
                throw new ArgumentNullException("Language cannot be null");
            }
            if (ContainsKey(Language) == true)
            {
                Remove(Language);
                if (OnModified != null)
                {
                    OnModified();
                }
            }
        }

        /// <summary>
        /// Reset all language entry and add a new language entry
        /// </summary>
        /// <param name="Value">The value.</param>
        /// <param name="Language">The language.</param>
        /// <exception cref="ArgumentNullException">Language cannot be null</exception>
        public void SetMonolanguageString(string Value, string Language)
        {

            if (string.IsNullOrEmpty(Language))
            {
                throw new ArgumentNullException("Language cannot be null");
            }


            if (string.IsNullOrEmpty(Value))
            {
                throw new SymbolsSharingException("Try to add an empty String for a non existing language");
            }


            // Reset
            int iCount = _Strings.Count;
            string sS = this[Language];


            _Strings.Clear();
            Add(Language, Value);

            // Compares the new value with the old value of the same language; replacing en="a"
            // with en="a" while dropping other entries does not raise OnModified.
            if ((sS == null && iCount > 0) || (sS != Value))
            {
                if (OnModified != null)
                {
                    OnModified();
                }
            }
        }

        /// <summary>
        /// Sets the string with a single language (reset historic)
        /// </summary>
        /// <param name="Value">The value.</param>
        /// <exception cref="ArgumentNullException">Try to add an empty String</exception>
        public void SetMonolanguageString(string Value)
        {

            if (string.IsNullOrEmpty(Value))
            {
                throw new ArgumentNullException("Try to add an empty String");
            }
            string sOldFirstValue = "";
            if (_Strings.Count > 0)
            {
                sOldFirstValue = this.FirstValue;
            }

            // Reset
            string sLanguage = this.DefaultUsedLanguage;

            _Strings.Clear();

            Add(sLanguage, Value);

            // Compares with the old first value, which may belong to another language than the
            // default.
            if (sOldFirstValue != Value)
            {
                if (OnModified != null)
                {
                    OnModified();
                }
            }
        }

        /// <summary>
        /// Destroy string list
        /// </summary>
        public void Dispose()
        {

            _Strings.Clear();
            _Strings = null;
        }

        /// <summary>
        /// Clone all data from the reference object to this object
        /// </summary>
        /// <param name="TheMultiLanguageStringToClone">The MultiLanguageString object to clone.</param>
        /// <exception cref="ArgumentNullException">TheMultiLanguageStringToClone</exception>
        public void CloneFrom(MultiLanguageString TheMultiLanguageStringToClone)
        {
            //Bad argument
            if (TheMultiLanguageStringToClone == null)
            {
                throw new ArgumentNullException("TheMultiLanguageStringToClone");
            }

            // Entries are overwritten in place by position, so OnModified fires only if an entry
            // or the count changes.
            bool FireModified = false;

            int iStringCounter = 0;
            for (; iStringCounter < TheMultiLanguageStringToClone._Strings.Count; iStringCounter++)
            {
                StringEntry ToClone = TheMultiLanguageStringToClone._Strings[iStringCounter];

                if (iStringCounter < _Strings.Count)
                {
                    StringEntry SourceProperty = _Strings[iStringCounter];
                    // Do a brut time and memory (co) consumming comparison of object
                    if (ToClone.Equals(SourceProperty) == false)
                    {
                        this._Strings[iStringCounter] = new StringEntry(ToClone.LanguageCode, ToClone.Value);
                        FireModified = true;
                    }
                }
                else
                {
                    this._Strings.Add(new StringEntry(ToClone.LanguageCode, ToClone.Value));
                    FireModified = true;
                }
            }

            // Remove any other strings left in the current list
            if (iStringCounter < this._Strings.Count)
            {
                int iCurrentValueCount = this._Strings.Count;
                // Always removes at the same index, since each removal shifts the tail down; e.g.
                // 5 entries and 3 cloned remove index 3 twice.
                for (int i = iStringCounter; i < iCurrentValueCount; i++)
                {
                    this._Strings.RemoveAt(iStringCounter);
                }
                FireModified = true;
            }


            if (FireModified && OnModified != null)
            {
                OnModified();
            }
        }

        /// <summary>
        /// Deletes all strings
        /// </summary>
        public void DeleteAll()
        {
            if (this._Strings.Count > 0)
            {
                this._Strings.Clear();
                if (OnModified != null)
                {
                    OnModified();
                }
            }
        }

        /// <summary>
        /// Creates a clone of current multilanguage string
        /// </summary>
        /// <returns>The cloned MultiLanguageString</returns>
        internal MultiLanguageString Clone()
        {

            MultiLanguageString m = new MultiLanguageString(1);

            foreach (string sLanguageCode in Languages)
            {
                // AddString throws on a null value, so an entry stored with a null value makes
                // cloning fail.
                m.AddString(this[sLanguageCode].ToString(), sLanguageCode);
            }
            return m;
        }

        #endregion

        #region events

        /// <summary>
        /// Occurs when [modified].
        /// </summary>
        internal event InternalSubElementEventHandler OnModified;

        #endregion

        #region private/internal methods

        private bool ContainsKey(string Key)
        {
            foreach (StringEntry s in this._Strings)
            {
                if (s.LanguageCode == Key)
                {
                    return true;
                }

            }
            return false;
        }

        /// <exception cref="SymbolsSharingException">Key already in the List</exception>
        private void Add(string Key, string Value)
        {
            if (ContainsKey(Key))
            {
                throw new SymbolsSharingException(Key + " already in list");
            }
            this._Strings.Add(new StringEntry(Key, Value));
        }

        /// <exception cref="SymbolsSharingException">Key not in the List</exception>
        private void Remove(string Key)
        {
            int i = 0;
            int ind = -1;

            foreach (StringEntry p in _Strings)
            {
                if (p.LanguageCode == Key)
                {
                    ind = i;
                    break;
                }
                i++;
            }

            if (ind == -1)
            {
                // Raised when the key is missing, despite the message text.
                throw new SymbolsSharingException(Key + " already in list");
            }
            this._Strings.RemoveAt(ind);
        }

        /// <summary>
        /// Returns the first position whose code matches exactly, or -1.
        /// </summary>
        private int IndexOfLanguage(string Key)
        {
            for (int i = 0; i < this._Strings.Count; i++)
            {
                if (this._Strings[i].LanguageCode == Key)
                {
                    return i;
                }
            }
            return -1;
        }
        #endregion
    }
}
