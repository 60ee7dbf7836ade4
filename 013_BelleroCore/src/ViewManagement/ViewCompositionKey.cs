namespace Bellero.Core.ViewManagement
{
    /// <summary>
    /// Names a view and its view model by their registration names in the UI container; two keys
    /// with the same names are equal.
    /// </summary>
    public class ViewCompositionKey
    {
        public ViewCompositionKey(string viewKey, string viewModelKey)
        {
            ViewKey = viewKey;
            ViewModelKey = viewModelKey;
        }

        public string ViewKey { get; }

        public string ViewModelKey { get; }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            return obj.GetType() == GetType() && ViewKey == ((ViewCompositionKey)obj).ViewKey && ViewModelKey == ((ViewCompositionKey)obj).ViewModelKey;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return ((ViewKey != null ? ViewKey.GetHashCode() : 0) * 397) ^ (ViewModelKey != null ? ViewModelKey.GetHashCode() : 0);
            }
        }

        public static bool operator ==(ViewCompositionKey left, ViewCompositionKey right) => Equals(left, right);

        public static bool operator !=(ViewCompositionKey left, ViewCompositionKey right) => !Equals(left, right);
    }
}
