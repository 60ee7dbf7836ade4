namespace Domain.Core.Scripting
{
    public class UpdateTextScriptInfo
    {
        /// <summary>
        /// Mutable pairing of an int index with text.
        /// </summary>
        public int Index { get; set; }

        public string TextScript { get; set; }
    }
}
