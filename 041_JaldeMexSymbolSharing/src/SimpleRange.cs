/*
 * Sets up a range's three multilingual descriptions, sends each one's modification event to one
 * shared handler, and gives the step a default of one in the owner's value data type.
 */
using System.Xml.Serialization;
using Utilities = JaldeMex.SymbolSharing.Utility.Utilities;

namespace JaldeMex.SymbolSharing
{
	public partial class SimpleRange : AllowedValues
	{


		public SimpleRange(RangeDefinition TheOwner)
			: base(TheOwner)
		{
			this._StepDescription = new MultiLanguageString(1);
			this._LowerValueDescription = new MultiLanguageString(1);
			this._UpperValueDescription = new MultiLanguageString(1);

			this._StepDescription.OnModified += new InternalSubElementEventHandler(this.OnDescriptionModified);
			this._LowerValueDescription.OnModified += new InternalSubElementEventHandler(this.OnDescriptionModified);
			this._UpperValueDescription.OnModified += new InternalSubElementEventHandler(this.OnDescriptionModified);

			// Converting "1" through the owner's data type keeps the step's type in line with the
			// range's values.
			this._Step = Utilities.MakeValueForType("1", TheOwner.RangeValueDataType);
		}
	}
}
