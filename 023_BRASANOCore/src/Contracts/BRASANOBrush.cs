/*
 * Describes a brush that pairs a WPF fore and back Brush with optional DashStyle patterns, a
 * BrushType and an opaque source object. The shared instances are built by static factories and
 * frozen while the type initializes. Freeze marks the object read-only first, then freezes each
 * freezable member, then calls the OnFreeze hook. After that, SetProperty throws for any change.
 * Values that are not already IBrush are converted through the converter registered on
 * DependencyProvider.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Media;

namespace BRASANO.Core.Contracts
{
    public class BRASANOBrush : IBrush
    {
        #region Fields

        /// <summary>
        /// Static fields initialize in textual order on first use of the type, and each factory
        /// freezes its brush before the field is published.
        /// </summary>
        public static readonly IBrush BlackBrush = CreateBlackBrush();
        public static readonly IBrush TransparentBrush = CreateTransparentBrush();
        /// <summary>
        /// Built with the protected constructor, so its brushes, patterns and Source are null and
        /// BrushType keeps its default value.
        /// </summary>
        public static readonly IBrush EmptyBrush = new BRASANOBrush();
        public static readonly IBrush DefaultShadowBrush = CreateShadowBrush();

        private Brush _foreBrush;
        private Brush _backBrush;

        #endregion Fields

        public virtual Brush ForeBrush
        {
            get
            {
                return _foreBrush;
            }
            protected set
            {
                _foreBrush = value;
            }
        }
        /// <summary>
        /// The BrushType enum cast to int.
        /// </summary>
        public int Type => (int)BrushType;

        public virtual DashStyle ForePattern { get; protected set; }
        public virtual Brush BackBrush
        {
            get
            {
                return _backBrush;
            }
            protected set
            {
                _backBrush = value;
            }
        }
        public virtual DashStyle BackPattern { get; protected set; }
        public BrushType BrushType { get; }
        public object Source { get; }
        public bool IsFrozen { get; private set; }

        /// <summary>
        /// Leaves every member at its default; EmptyBrush and subclasses use it.
        /// </summary>
        protected BRASANOBrush()
        {
        }

        /// <summary>
        /// The brushes go straight into the backing fields, so overridden ForeBrush and BackBrush
        /// setters do not run here; no argument is checked for null.
        /// </summary>
        public BRASANOBrush(BrushType brushType, Brush foreBrush, DashStyle forePattern,
                        Brush backBrush, DashStyle backPattern, object source)
        {
            BrushType = brushType;
            _foreBrush = foreBrush;
            ForePattern = forePattern;
            _backBrush = backBrush;
            BackPattern = backPattern;
            Source = source;
        }

        #region Methods

        private static IBrush CreateBlackBrush()
        {
            var brush = new SolidBrush(Colors.Black);

            brush.Freeze();
            return brush;
        }

        private static IBrush CreateShadowBrush()
        {
            var brush = new SolidBrush(0x808080);

            brush.Freeze();
            return brush;
        }

        private static IBrush CreateTransparentBrush()
        {
            var brush = new SolidBrush(Colors.Transparent);

            brush.Freeze();
            return brush;
        }
        public void Freeze()
        {
            // A repeat call returns here, so OnFreeze runs at most once per instance.
            if (IsFrozen) return;

            // Must come before the calls below, because FreezeIfRequired does nothing while
            // IsFrozen is false.
            IsFrozen = true;

            FreezeIfRequired(ForeBrush);
            FreezeIfRequired(ForePattern);
            FreezeIfRequired(BackBrush);
            FreezeIfRequired(BackPattern);

            OnFreeze();
        }

        /// <summary>
        /// Hook for subclasses to freeze extra members; it runs after the four base members.
        /// </summary>
        protected virtual void OnFreeze()
        {
        }

        /// <summary>
        /// Skips null members, members that cannot be frozen (these stay mutable) and members
        /// already frozen.
        /// </summary>
        protected void FreezeIfRequired(Freezable freezable)
        {
            if (freezable != null && IsFrozen &&
                freezable.CanFreeze && !freezable.IsFrozen)
            {
                freezable.Freeze();
            }
        }
        /// <summary>
        /// Throws once frozen. If object.Equals finds the value unchanged, it returns false with no
        /// side effect. Otherwise it stores the value, invalidates the named property and returns
        /// true.
        /// </summary>
        protected bool SetProperty<TValue>(ref TValue field, TValue value, string affectedProperty)
        {
            if (IsFrozen) throw new ReadOnlyException("Object is readonly.");
            if (Equals(field, value)) return false;

            field = value;
            InvalidateProperty(affectedProperty);

            return true;
        }

        /// <summary>
        /// Resets the named property to null through its protected setter; names not listed are
        /// ignored, and overrides can add more.
        /// </summary>
        protected virtual void InvalidateProperty(string propertyName)
        {
            switch (propertyName)
            {
                case nameof(BackPattern):
                    BackPattern = null;
                    break;

                case nameof(BackBrush):
                    BackBrush = null;
                    break;

                case nameof(ForePattern):
                    ForePattern = null;
                    break;

                case nameof(ForeBrush):
                    ForeBrush = null;
                    break;
            }
        }

        /// <summary>
        /// IBrush instances come back unchanged; anything else needs SetBrushConverter to have run
        /// first, since BrushConverter is null until then.
        /// </summary>
        public static IBrush ConvertToBrush(object brush)
        {
            if (brush is IBrush brasanoBrush)
            {
                return brasanoBrush;
            }
            return DependencyProvider.BrushConverter.ConvertToBrush(brush);
        }

        #endregion Methods
    }
}
