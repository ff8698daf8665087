/*
 * Result of a closed overlay: an OverlayMessageResult plus optional data, with value equality over
 * both. The generic subclass only adds a typed Data view. Equality also requires the same runtime
 * type, so an OverlayResult<T> never equals a plain OverlayResult holding the same values.
 */
using System;

namespace Mvvm.Overlay
{
    public class OverlayResult<T> : OverlayResult
    {
        public OverlayResult(OverlayMessageResult result, T data)
            : base(result, data)
        {
        }

        public new T Data
        {
            get { return (T)base.Data; }
        }
    }

    public class OverlayResult : EventArgs
    {
        readonly object _data;

        public OverlayResult(OverlayMessageResult result, object data)
        {
            Result = result;
            _data = data;
        }

        public OverlayResult(OverlayMessageResult result) : this(result, null) { }

        public OverlayMessageResult Result { get; private set; }

        public object Data
        {
            get { return _data; }
        }

        /// <summary>
        /// Returns a new instance on each read; comparisons still work because == uses value
        /// equality.
        /// </summary>
        public static OverlayResult Cancelled
        {
            get { return new OverlayResult(OverlayMessageResult.Cancel); }
        }
        public static OverlayResult NoData
        {
            get { return new OverlayResult(OverlayMessageResult.None); }
        }
        protected bool Equals(OverlayResult other)
        {
            return Result == other.Result && Equals(_data, other._data);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((OverlayResult)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Example: if Result converts to 2 and the data hashes to 5, the hash is (2 * 397)
                // ^ 5 = 794 ^ 5 = 799. unchecked lets the multiplication wrap instead of throwing.
                return ((int)Result * 397) ^ (_data != null ? _data.GetHashCode() : 0);
            }
        }

        public static bool operator ==(OverlayResult left, OverlayResult right)
        {
            // Static object.Equals handles null on either side before calling the virtual Equals.
            return Equals(left, right);
        }

        public static bool operator !=(OverlayResult left, OverlayResult right)
        {
            return !Equals(left, right);
        }
    }
}
