/*
 * Describes a bit range by StartBit, EndBit and Length, all UInt16, kept so that Length equals
 * EndBit minus StartBit plus one. A mode flag records which bound is derived: setting Length makes
 * EndBit follow StartBit, while setting EndBit pins it and makes Length follow instead. Each
 * setter refuses changes on a read-only link and raises the internal OnElementChanged only after a
 * real change.
 */
using System;

namespace JaldeMex.SymbolSharing
{
    [CLSCompliant(false)]
    public class BitsManagement
    {
        private ISymbolsLink _AttachedToLink;
        private UInt16 _StartBit;
        private UInt16 _EndBit;
        private UInt16 _Lenght;
        /// <summary>
        /// True while EndBit is derived from StartBit and Length; false after EndBit is set
        /// directly, when Length is derived instead.
        /// </summary>
        private bool _EndBitCalculated;

        public BitsManagement(ISymbolsLink AttachedToLink)
        {
            // The default range is a single bit: StartBit 0, Length 1, EndBit 0.
            _EndBitCalculated = true;
            _EndBit = 0;
            _Lenght = 1;
            _AttachedToLink = AttachedToLink;
        }

        [CLSCompliant(false)]
        public UInt16 StartBit
        {
            get { return _StartBit; }
            set
            {
                if (_AttachedToLink.ReadOnly)
                    throw new LinkAccessException(_AttachedToLink);
                // When EndBit was set explicitly, the new StartBit is checked against it.
                if (!_EndBitCalculated && _EndBit < value)
                    throw new ArgumentException("StartBit can't be greater than EndBit");
                if (_StartBit != value)
                {
                    _StartBit = value;
                    // Example: in derived mode with Length 8, setting StartBit to 16 gives EndBit
                    // 23; with EndBit pinned at 7, setting StartBit to 4 gives Length 4.
                    if (_EndBitCalculated)
                        _EndBit = (UInt16)(_StartBit + _Lenght - 1);
                    else
                        _Lenght = (UInt16)(_EndBit - _StartBit + 1);
                    this.HasBeenModified();
                }
            }
        }

        [CLSCompliant(false)]
        public UInt16 EndBit
        {
            get
            {
                return _EndBit;
            }
            set
            {
                if (_AttachedToLink.ReadOnly)
                    throw new LinkAccessException(_AttachedToLink);
                if (_EndBit != value)
                {
                    // EndBit must be strictly greater than StartBit, so this setter never yields a
                    // Length of 1.
                    if (value <= _StartBit)
                        throw new ArgumentException("EndBit can't be lower than StartBit");
                    _EndBit = value;
                    _EndBitCalculated = false;
                    _Lenght = (UInt16)(_EndBit - _StartBit + 1);
                    this.HasBeenModified();
                }
            }
        }

        [CLSCompliant(false)]
        public UInt16 Length
        {
            get
            {
                return _Lenght;
            }
            set
            {
                if (_AttachedToLink.ReadOnly)
                    throw new LinkAccessException(_AttachedToLink);
                // Setting Length returns to derived mode: EndBit becomes StartBit plus Length
                // minus 1.
                if (_Lenght != value)
                {
                    _Lenght = value;
                    _EndBit = (UInt16)(_StartBit + _Lenght - 1);
                    _EndBitCalculated = true;
                    this.HasBeenModified();
                }
            }
        }

        public override int GetHashCode()
        {
            // Example: the default range (Length 1, StartBit 0, EndBit 0) hashes to 16777216.
            return (_Lenght << 24) + (_StartBit << 16) + _EndBit;
        }
        public bool Equals(BitsManagement With)
        {
            if (With == null)
                return false;
            // The mode flag is not compared, so two ranges with the same bits are equal whichever
            // bound is pinned.
            bool Result = _StartBit == With._StartBit && _EndBit == With._EndBit && _Lenght == With._Lenght;
            return Result;
        }

        /// <summary>
        /// Copies all four fields including the mode flag, with no read-only check and no
        /// OnElementChanged.
        /// </summary>
        public void CloneFrom(BitsManagement TheBitsManagement)
        {
            if (TheBitsManagement == null)
                throw new ArgumentNullException("TheBitsManagement");
            _StartBit = TheBitsManagement._StartBit;
            _EndBit = TheBitsManagement._EndBit;
            _Lenght = TheBitsManagement._Lenght;
            _EndBitCalculated = TheBitsManagement._EndBitCalculated;
        }

        #region internal

        internal event InternalSubElementEventHandler OnElementChanged;

        private void HasBeenModified()
        {
            if (OnElementChanged != null)
                OnElementChanged();
        }
        #endregion
    }
}
