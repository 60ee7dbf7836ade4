using System.Collections.Generic;

namespace Domain.Core.Common
{
    /// <summary>
    /// Collects parameters per message key; repeated calls for the same key append rather than
    /// replace, so one key can accumulate parameters from many calls.
    /// </summary>
    public class StatusReport
    {
        /// <summary>
        /// Словарь, связывающий ключи сообщений с параметрами.
        /// </summary>
        public IReadOnlyDictionary<string, List<object>> MessageKeyParameters
        {
            get
            {
                // Exposes the live dictionary, so readers see later additions, and the lists
                // inside it can still be changed through a cast.
                return _messageKeyParameters;
            }
        }

        /// <summary>
        /// Словарь, связывающий ключи сообщений с параметрами.
        /// </summary>
        private readonly Dictionary<string, List<object>> _messageKeyParameters = new Dictionary<string, List<object>>();

        /// <summary>
        /// Добавляет или обновляет статус сообщения с указанными параметрами.
        /// </summary>
        /// <param name="messageKey">Ключ сообщения.</param>
        /// <param name="parameters">Параметры для форматирования сообщения.</param>
        public void AddOrUpdateStatus(string messageKey, params object[] parameters)
        {
            // A null key makes the dictionary lookup throw ArgumentNullException; keys are
            // compared case-sensitively by the default comparer.
            if (!_messageKeyParameters.TryGetValue(messageKey, out var existingParameters))
            {
                existingParameters = new List<object>();
                _messageKeyParameters[messageKey] = existingParameters;
            }

            // A key with no parameters is still recorded with an empty list, so the status is
            // reported even when nothing is appended.
            if (parameters != null)
            {
                existingParameters.AddRange(parameters);
            }
        }
    }
}
