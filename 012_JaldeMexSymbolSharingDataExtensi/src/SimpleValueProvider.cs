using System;
using System.Xml;

using JaldeMex.SymbolSharing;
using JaldeMex.SymbolSharing.Utility;

namespace JaldeMex.SymbolSharing.DataExtension
{
	/// <summary>
	/// This class is an implementation example of IItemExtension
	/// fo managing static values in a Symbol
	/// </summary>
	public class SimpleValueProvider : ItemExtensionBase, IValueProvider
	{
		/*
		 *  PRIVATE VARS
		 */
		private Object _Value;
		private DataQuality _DataQuality;

		/*
		 *  CONSTRUCTORS
		 */
		/// <summary>
		/// Default Constructor
		/// </summary>
		public SimpleValueProvider()
		{
			_SupportedExtension = IItemExtensionType.Value;
		}

		/// <summary>
		/// Constructor with new Owner
		/// </summary>
		/// <param name="WithOwner"></param>
		public SimpleValueProvider(IItemCommonProperties WithOwner): base(WithOwner)
		{
			_SupportedExtension = IItemExtensionType.Value;
		}

		/*
		 *  PUBLIC PROP
		 */
		/// <summary>
		/// Set and get the value for current Extension
		/// </summary>
		public Object Value
		{
			get
			{
				return _Value;
			}
			set
			{
				// Setting the value needs an owner whose link is writable; the same check guards
				// DataQuality.
				if (Owner == null)
					throw new SymbolsSharingException("The Owner of this SimpleValueProvider is null");
				if (Owner.AttachedToLink.ReadOnly)
					throw new LinkAccessException(Owner.AttachedToLink);
				// Object.Equals handles null on either side, so setting null over null raises no
				// event.
				if (!Equals(value, _Value))
				{
					// Change value
					_Value = value;
					// Fire handler if attached
					if (OnValueChanged != null)
						OnValueChanged(Owner);
					// LinkModification
					RaiseOnModified();
				}
			}
		}

		/// <summary>
		/// Set and get the DataQuality for current Extension
		/// </summary>
		public DataQuality DataQuality
		{
			get
			{
				return _DataQuality;
			}
			set
			{
				if (Owner == null)
					throw new SymbolsSharingException("The Owner of this SimpleValueProvider is null");
				if (Owner.AttachedToLink.ReadOnly)
					throw new LinkAccessException(Owner.AttachedToLink);
				if (!value.Equals(_DataQuality))
				{
					// Change value
					_DataQuality = value;
					// Fire handler if attached
					if (OnDataQualityChanged != null)
						OnDataQualityChanged(Owner);
					// LinkModification
					RaiseOnModified();
				}
			}
		}

		/*
		 * PUBLIC METHODS
		*/
		/// <summary>
		/// Returns current Extension specified  by IItemExtensionType
		/// </summary>
		/// <param name="SupportedExtension"></param>
		/// <returns></returns>
		public sealed override IItemExtension GetExtensionFor(IItemExtensionType SupportedExtension)
		{
			if (SupportedExtension == IItemExtensionType.Value)
				return this;
			return null;
		}
		/// <summary>
		/// Clone an existing ValueProvider from another Source IItemExtension, if shares same SupportedExtension
		/// </summary>
		/// <param name="Source"></param>
		public override void CloneFrom(IItemExtension Source)
		{
			// Only the Value flag needs to be set in Source.SupportedExtension; other flags may
			// also be present.
			if ((Source.SupportedExtension & IItemExtensionType.Value) > 0)
			{
				// Clone all base attributes
				base.CloneFrom(Source);
				IValueProvider s = Source as IValueProvider;
				// The fields are written directly, so cloning fires no change events and never
				// checks whether the link is read-only.
				_Value = s.Value;
				_DataQuality = s.DataQuality;
			} else 
				throw new CloneOperationException("Source do not supports IItemExtensionType.Value type"); 
		}
		/// <summary>
		/// Returns a new clone of current ValueProvider
		/// </summary>
		/// <returns></returns>
		public override IItemExtension GetNewClone()
		{
			SimpleValueProvider p = new SimpleValueProvider();
			// The new instance has no owner; CloneFrom still works because it bypasses the
			// property setters.
			p.CloneFrom(this);
			return p;
		}
		/// <summary>
		/// Copy values from especified Data string of serializer
		/// </summary>
		/// <param name="Data"></param>
		/// <param name="ExtensionType"></param>
		public override void FromSerializer(string Data, IItemExtensionType ExtensionType)
		{
			String sdata;
			DataQuality dq = DataQuality.none;
			if ((ExtensionType != IItemExtensionType.Value))
				throw new SymbolsSharingException("Can't set SimpleValueProvider for requested Extension Type");
			if (Data == null) 
				throw new SymbolsSharingException("Can't set SimpleValueProvider with null Data");
			if ((Owner != null) &&  (!Owner.AttachedToLink.ReadOnly))
			{
				// Value read only if ownet not readonly
				if (Data == "undefined")
				{
					// These go through the property setters, so change events and RaiseOnModified
					// fire just as they would for any other update.
					Value = null;
					DataQuality = DataQuality.none;
					return;
				}
				int pos = Data.IndexOf("Quality:");

				// A position of zero would mean the text starts with the marker, and that case is
				// treated the same as having no quality part.
				if (pos > 0)
				{
					// The value text starts after the leading "{Value:" of seven characters and ends
					// at the comma before the quality marker; for "{Value:12,Quality:\"Good\"}" this
					// yields "12", so the start and length must be kept in step with the layout
					// written by ToSerializer.
					sdata = Data.Substring(7, pos - 8);
					String s = Data.Substring(pos + 8);
					// Drops the closing brace and the quotes around the quality text; if
					// Enum.TryParse fails, dq stays at none.
					s = s.Substring(0,s.Length - 1).Trim('"');
					Enum.TryParse(s, out dq);
				}
				else
					// Without a quality part the value text runs from after "{Value:" to the closing brace.
					sdata = Data.Substring(7, Data.Length - 8);
				// ToSerializer writes a string value between quotes, which are not part of it.
				bool quoted = sdata.Length > 1 && sdata[0] == '"' && sdata[sdata.Length - 1] == '"';
				if (quoted)
					sdata = sdata.Substring(1, sdata.Length - 2);

				SymbolBase sym = Owner as SymbolBase;
				if (sym != null)
				{
					// Kinds ordered before the complex kinds are converted to a typed value; struct and
					// other complex kinds keep the value text.
					// The unquoted text undefined is what ToSerializer writes for no value.
					if (!quoted && sdata == "undefined")
						Value = null;
					else if (sym.DataTypeKind < DataTypeKind.ComplexDataType)
					{
						try
						{
							Value = Utilities.MakeValueForType(sdata, sym.DataTypeKind);
						} catch (Exception e)
						{
							Value = null;
							DataQuality = dq;
							// The value is cleared and the parsed quality is stored before the
							// exception is thrown, so a caller that catches it finds the symbol
							// undefined instead of holding a stale value.
							throw new SymbolsSharingException("Value not compatible with SimpleValueProvider for " + Owner.ID, e.InnerException);
						}
					}
					else  // must be struct or string
						Value = sdata;
				}
				// This is reached only when the owner is a SymbolBase or not; for any other owner
				// the value is left unchanged and only the quality is updated.
				DataQuality = dq;
			}
			else
				throw new SymbolsSharingException("Can't execute FromSerializer : Link is read Only or Owner is null");
		}

		/// <summary>
		/// Copy values from especified XmlNode of serializer
		/// </summary>
		public override void FromSerializer(XmlNode FromNode, IItemExtensionType ExtensionType)
		{
			if ((ExtensionType != IItemExtensionType.Value))
				throw new SymbolsSharingException("Can't get SimpleValueProvider for requested Extension Type");
			if ((Owner != null) &&  (!Owner.AttachedToLink.ReadOnly))
			{
				DataQuality dq = DataQuality.none;
				XmlNode vnode = FromNode.SelectSingleNode("Value");
				if (vnode != null)
				{
					// value
					XmlAttribute dqatt = vnode.Attributes["Quality"];
					if (dqatt != null)
						Enum.TryParse(dqatt.Value, out dq);		
					SymbolBase sym = Owner as SymbolBase;
					if (sym != null)
					{
						if (sym.DataTypeKind < DataTypeKind.ComplexDataType)
						{
							try
							{
								Value = Utilities.MakeValueForType(vnode.InnerText, sym.DataTypeKind);
							} catch (Exception e)
							{
								Value = null;
								DataQuality = dq;
								throw new SymbolsSharingException("Value not compatible with SimpleValueProvider for " + Owner.ID, e.InnerException);
							}
						}
						else  // must be struct or string
							Value = vnode.InnerText;
					}
				}
				else  // no value
					_Value = null;
				DataQuality = dq;
				}
			else
				throw new SymbolsSharingException("Can't execute FromSerializer : Link is read Only or Owner is null");
		}
		/// <summary>
		/// Provides a Serialized string of current SimpleValueProvider in SymbolSharing form
		/// </summary>
		/// <returns></returns>
		public override String ToSerializer(IItemExtensionType ExtensionType)
		{
			String s;
			if ((ExtensionType != IItemExtensionType.Value))
				throw new SymbolsSharingException("Can't provide ToSerialize on SimpleValueProvider for requested Extension Type");
			if (_Value != null) 
				s = _Value.ToString();
			else
				s = "undefined";
			// Only string values are quoted, so a string "undefined" can be told apart from the
			// undefined marker.
			if (_Value is string)
				s = "\"" + s + "\"";
			// Quality is left out when it is none, so the output takes one of two forms: {Value:x}
			// or {Value:x,Quality:"q"}.
			if (_DataQuality != DataQuality.none)
				s = "{Value:" + s + ",Quality:\"" + _DataQuality.ToString() + "\"}";
			else
				s = "{Value:" + s + "}";
			return s;
		}
		/// <summary>
		/// Provides values of Extension serialized to specified XmlNode
		/// </summary>
		/// <param name="ToNode"></param>
		/// <param name="ExtensionType"></param>
		public override void ToSerializer(XmlNode ToNode, IItemExtensionType ExtensionType)
		{
			if ((ExtensionType != IItemExtensionType.Value))
				throw new SymbolsSharingException("Can't provide ToSerialize on SimpleValueProvider for requested Extension Type");
			if (ToNode != null) 
			{
				XmlNode nvalue = ToNode.OwnerDocument.CreateElement("Value");
				XmlAttribute dq = ToNode.OwnerDocument.CreateAttribute("Quality");
				// The XML form always writes the Quality attribute, even when it is NotSupported; a null
				// value leaves the element empty.
				dq.Value = _DataQuality.PrimaryName() ;
				nvalue.Attributes.Append(dq);
				if (_Value != null)
					nvalue.InnerText = _Value.ToString();
				ToNode.AppendChild(nvalue);
			}
			else
				throw new SymbolsSharingException("Can't provide ToSerialize on SimpleValueProvider ; ToNode parameter is null");
		}
		/*
		 * EVENTS
		 */
		/// <summary>
		/// An event that will be throw when value is changed
		/// </summary>
		public event SymbolsListItemEventHandler OnValueChanged;

		/// <summary>
		/// An event that will be raised when dataquality is changed
		/// </summary>
		public event SymbolsListItemEventHandler OnDataQualityChanged;
	}
}
