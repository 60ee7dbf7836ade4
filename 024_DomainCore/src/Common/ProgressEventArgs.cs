using System;

namespace Domain.Core.Common
{
    /// <summary>
    /// Предоставляет данные о событии изменения прогресса.
    /// </summary>
    public class ProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="ProgressEventArgs"/> с указанным значением прогресса.
        /// </summary>
        /// <param name="value">Текущее значение прогресса.</param>
        /// <param name="message">Сообщение, связанное с прогрессом.</param>
        public ProgressEventArgs(double value, string message = null)
        {
            // Value is not clamped or range-checked here, so any double, including negative or
            // NaN, is passed through as given; IsIndeterminate stays false on this path.
            Value = value;
            Message = message;
        }

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="ProgressEventArgs"/> с указанием неопределённости прогресса.
        /// </summary>
        /// <param name="isIndeterminate">Указывает, является ли прогресс неопределённым.</param>
        /// <param name="message">Сообщение, связанное с прогрессом.</param>
        public ProgressEventArgs(bool isIndeterminate, string message = null)
        {
            // Value stays 0 on this path, so a reader must check IsIndeterminate before treating
            // Value as real progress.
            IsIndeterminate = isIndeterminate;
            Message = message;
        }

        /// <summary>
        /// Показывает, является ли прогресс неопределённым.
        /// </summary>
        public bool IsIndeterminate { get; }

        /// <summary>
        /// Получает значение прогресса.
        /// </summary>
        public double Value { get; }

        /// <summary>
        /// Получает сообщение, связанное с прогрессом.
        /// </summary>
        public string Message { get; }

        /// <summary>
        /// Создаёт новый экземпляр <see cref="ProgressEventArgs"/> с указанным значением прогресса.
        /// </summary>
        /// <param name="value">Значение прогресса.</param>
        /// <param name="message">Сообщение, связанное с прогрессом.</param>
        /// <returns>Экземпляр класса <see cref="ProgressEventArgs"/>.</returns>
        public static ProgressEventArgs CreateFromValue(double value, string message = null)
            => new ProgressEventArgs(value, message);

        /// <summary>
        /// Создаёт новый экземпляр <see cref="ProgressEventArgs"/> с неопределённым значением прогресса.
        /// </summary>
        /// <param name="message">Сообщение, связанное с прогрессом.</param>
        /// <returns>Экземпляр класса <see cref="ProgressEventArgs"/>.</returns>
        public static ProgressEventArgs CreateIndeterminate(string message = null)
            => new ProgressEventArgs(true, message);

        /// <summary>
        /// Создаёт новый экземпляр <see cref="ProgressEventArgs"/> с указанным сообщением.
        /// </summary>
        /// <param name="message">Сообщение, связанное с прогрессом.</param>
        /// <returns>Экземпляр класса <see cref="ProgressEventArgs"/>.</returns>
        public static ProgressEventArgs Create(string message = null)
            => new ProgressEventArgs(false, message);

        /// <summary>
        /// Создает новый экземпляр <see cref="StatusEventArgs"/> с указанными параметрами.
        /// </summary>
        /// <param name="message">Сообщение, связанное с событием прогресса.</param>
        /// <param name="parameters">Параметры для форматирования сообщения.</param>
        /// <returns>Новый экземпляр <see cref="StatusEventArgs"/>.</returns>
        public static StatusEventArgs CreateFromParameters(string message, object[] parameters)
            => new StatusEventArgs(message, parameters);
    }
}
