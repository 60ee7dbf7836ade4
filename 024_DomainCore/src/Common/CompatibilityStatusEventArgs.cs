using System;

namespace Domain.Core.Common
{
    /// <summary>
    /// Предоставляет данные о событии изменения статуса совместимости.
    /// </summary>
    public class CompatibilityStatusEventArgs : ProgressEventArgs
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="CompatibilityStatusEventArgs"/> с указанным статусом совместимости.
        /// </summary>
        /// <param name="statusKey">Ключ сообщения.</param>
        public CompatibilityStatusEventArgs(CompatibilityStatusKeys statusKey) : base(0)
        {
            // Progress is fixed at 0 and not indeterminate; only StatusKey carries meaning for
            // this event.
            this.StatusKey = statusKey;
        }

        /// <inheritdoc />
        public CompatibilityStatusEventArgs(double value, string message = null) : base(value, message)
        {
            // The base constructor has already run before this throw, but the caller never
            // receives an instance.
            throw new NotSupportedException();
        }

        /// <inheritdoc />
        public CompatibilityStatusEventArgs(bool isIndeterminate, string message = null) : base(isIndeterminate, message)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Получает ключ сообщения.
        /// </summary>
        public CompatibilityStatusKeys StatusKey { get; }
    }
}
