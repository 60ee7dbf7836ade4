namespace Domain.Core.Common
{
    /// <summary>
    /// Предоставляет данные о событии изменения прогресса.
    /// </summary>
    public class StatusEventArgs : ProgressEventArgs
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса StatusEventArgs с сообщением и параметрами.
        /// </summary>
        /// <param name="message">Сообщение, связанное с событием прогресса.</param>
        /// <param name="parameters">Параметры для форматирования сообщения.</param>
        public StatusEventArgs(string @message, object[] parameters) : base(false, message)
        {
            // The array is stored as given, not copied, and may be null; changes made by the
            // caller after construction are visible through Parameters.
            this.Parameters = parameters;
        }

        /// <inheritdoc />
        public StatusEventArgs(double value, string message = null) : base(value, message)
        {
        }

        /// <inheritdoc />
        public StatusEventArgs(bool isIndeterminate, string message = null) : base(isIndeterminate, message)
        {
        }

        /// <summary>
        /// Получает параметры для форматирования сообщения.
        /// </summary>
        public object[] Parameters { get; }
    }
}
