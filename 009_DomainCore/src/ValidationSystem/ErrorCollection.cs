using Bellero.Shared.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Domain.Core.ValidationSystem
{
    /// <summary>
    /// An unordered set of validation errors, in which errors with the same object, property and
    /// message key are merged.
    /// </summary>
    public sealed class ErrorCollection : ICollection<ValidationModel>
    {
        // Для контроля дублирования ошибок используется HashSet<T> с собственным IEqualityComparer:
        // сначала сравниваются хэш-коды (HashCodeCore), затем элементы сравниваются методом Equals (EqualsCore).
        // Если равный элемент уже есть в коллекции, новый не добавляется; иначе он просто добавляется в коллекцию.
        private static readonly DynamicEqualityComparer<ValidationModel> DefaultComparer =
            new DynamicEqualityComparer<ValidationModel>(EqualsCore, HashCodeCore);

        private readonly HashSet<ValidationModel>  _items = new HashSet<ValidationModel>(DefaultComparer);

        /// <summary>
        /// Null arguments throw instead of comparing as equal, so a null entry can never be matched
        /// in the set.
        /// </summary>
        private static bool EqualsCore(ValidationModel arg1, ValidationModel arg2)
        {
            if (arg1 == null)
            {
                throw new ArgumentNullException(nameof(arg1));
            }
            if (arg2 == null)
            {
                throw new ArgumentNullException(nameof(arg2));
            }
            if (ReferenceEquals(arg1, arg2))
            {
                return true;
            }

            return arg1.ObjectUniqueId == arg2.ObjectUniqueId
                   && IsStringEquals(arg1.PropertyFullName, arg2.PropertyFullName)
                   && IsStringEquals(arg1.ErrorMessageKey, arg2.ErrorMessageKey);
        }

        // Сравнивает строки и возвращает true если обе строки null или если одна из строк null, а другая - пустая.
        // Это нужно для того, чтобы можно было не задавать там, где не нужно значения свойств PropertyFullName и ErrorMessageKey
        // у класса ValidationModel, потому что возможны ситуации, когда эти значения не имеют смысла, а хэш-код по умолчанию
        // с null и пустой строкой не совпадает.
        private static bool IsStringEquals(string str1, string str2)
        {
            if (string.IsNullOrEmpty(str1) && string.IsNullOrEmpty(str2))
            {
                return true;
            }

            return StringComparer.Ordinal.Equals(str1, str2);
        }

        /// <summary>
        /// Null is hashed as the empty string so that the hash agrees with IsStringEquals. For
        /// example, a null key and "" yield equal hashes and compare as equal.
        /// </summary>
        private static int HashCodeCore(ValidationModel arg) => HashCode.Combine(arg.ObjectUniqueId, arg.ErrorMessageKey ?? string.Empty, arg.PropertyFullName ?? string.Empty);

        public IEnumerator<ValidationModel> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Add(ValidationModel item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            if (item.ObjectUniqueId == null)
            {
                _items.Add(item);
            }

            // A Success result has the same identity as the error it clears, so Remove finds that
            // error under the same comparer.
            if (item.ErrorLevel is ErrorLevel.Success)
            {
                // В случае успеха - удаляем существующую ошибку с таким же ключом (ошибка исчезла).
                this.Remove(item);
                return;
            }

            // If an equal error is already present, HashSet keeps the first one and drops this one
            // silently.
            _items.Add(item);
        }

        public void Clear() => _items.Clear();

        public bool Contains(ValidationModel item) => _items.Contains(item);

        public void CopyTo(ValidationModel[] array, int arrayIndex) => _items.CopyTo(array, arrayIndex);

        /// <summary>
        /// Removal matches by id, property and key, not by reference.
        /// </summary>
        public bool Remove(ValidationModel item) => _items.Remove(item);

        public int Count => _items.Count;

        bool ICollection<ValidationModel>.IsReadOnly => false;
    }
}
