using Domain.Core.PropertySystem;
using Domain.Core.ValidationSystem;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Domain.Core.Common
{
	/// <summary>
	/// PropertyObject 확장 메서드 클래스입니다.
	/// </summary>
	public static class PropertyObjectExtensions
	{
		/// <summary>
		/// Several kinds share one identifier. Content, MasterScreen and Screen all map to
		/// "$Screen". This means an identifier cannot be
		/// mapped back to a single ObjectType.
		/// </summary>
		private static readonly Dictionary<ObjectType, string> TypeIdentifierMap = new Dictionary<ObjectType, string>()
	{
		{ ObjectType.Alarm, "$Alarm" },
		{ ObjectType.AlarmGroup, "$AlarmGroup" },
		{ ObjectType.AllAlarm, "$AllAlarm" },
		{ ObjectType.Content, "$Screen" },
		{ ObjectType.GraphicObject, "$GraphicObject" },
		{ ObjectType.Ingredient, "$Ingredient" },
		{ ObjectType.LocalVariable, "$Local" },
		{ ObjectType.LoggingGroup, "$DataLogging" },
		{ ObjectType.MasterScreen, "$Screen" },
		{ ObjectType.OperationLog, "$OperationLog" },
		{ ObjectType.RecipeControl, "$RecipeControl" },
		{ ObjectType.Screen, "$Screen" },
		{ ObjectType.SystemErrorGroup, "$SystemErrorGroup" },
		{ ObjectType.Equipment, "$Device" },
		{ ObjectType.Target, "$Target" }
	};

		/// <summary>
		/// 객체 이름의 구분자 
		/// </summary>
		public const string NameSeparator = ".";

		/// <summary>
		/// IPropertyObject 안의 모든 List, Object 속성 값들을 처리한다.
		/// </summary>
		/// <param name="propertyObject">PropertyObject</param>
		/// <param name="rootProperty">탐색을 시작할 PropertyName</param>
		/// <returns>IProperty, BindingValue로 묶인 결과 컬렉션 반환</returns>
		/// <exception cref="ArgumentNullException"> propertyObject가 null이면 예외 발생</exception>
		public static IEnumerable<(IProperty property, BindingValue boundValue)> EnumerateAllBoundProperties(this PropertyObject propertyObject, string rootProperty = null)
		{
			if (propertyObject == null)
			{
				throw new ArgumentNullException("propertyObject");
			}

			// Argument checks sit outside the iterator so they run eagerly. Inside an iterator,
			// the throw would be deferred until the first MoveNext.
			return EnumerateAllBoundPropertiesImpl(propertyObject, rootProperty);
		}

		private static IEnumerable<ValueTuple<IProperty, BindingValue>> EnumerateAllBoundPropertiesImpl(PropertyObject propertyObject, string rootProperty = null)
		{
			IPropertyCollection propertyCollection;

			if (string.IsNullOrEmpty(rootProperty))
			{
				propertyCollection = propertyObject.Properties;
			}
			else
			{
				// A name that is missing or not a collection yields nothing instead of throwing,
				// unlike the list helpers below.
				propertyCollection = propertyObject.GetProperty(rootProperty) as IPropertyCollection;

				if (propertyCollection == null)
				{
					yield break;
				}
			}

			// Only descendants are checked here. A binding held directly by the root property
			// itself is not reported, unlike the IProperty overload.
			foreach (var p in propertyCollection.EnumerateAllProperties())
			{
				var value = p.GetValue() as BindingValue;

				if (value != null)
				{
					yield return ValueTuple.Create<IProperty, BindingValue>(p, value);
				}
			}
		}

		/// <summary>
		/// IPropertyObject 안의 모든 List, Object 속성 값들을 처리한다.
		/// </summary>
		/// <param name="property">IProperty</param>
		/// <returns>IProperty, BindingValue로 묶인 결과 컬렉션 반환</returns>
		/// <exception cref="ArgumentNullException"> property가 null이면 예외 발생</exception>
		public static IEnumerable<(IProperty property, BindingValue boundValue)> EnumerateAllBoundProperties(this IProperty property)
		{
			if (property == null)
			{
				throw new ArgumentNullException("property");
			}

			return EnumerateAllBoundPropertiesImpl(property);
		}

		/// <summary>
		/// The property itself is checked first, so a bound leaf yields exactly one tuple and a
		/// bound collection also reports its bound descendants.
		/// </summary>
		private static IEnumerable<ValueTuple<IProperty, BindingValue>> EnumerateAllBoundPropertiesImpl(IProperty property)
		{
			var value = property.GetValue() as BindingValue;

			if (value != null)
			{
				yield return ValueTuple.Create<IProperty, BindingValue>(property, value);
			}

			var propertyCollection = property as IPropertyCollection;

			if (propertyCollection == null)
			{
				yield break;
			}

			foreach (var p in propertyCollection.EnumerateAllProperties())
			{
				value = p.GetValue() as BindingValue;

				if (value != null)
				{
					yield return ValueTuple.Create<IProperty, BindingValue>(p, value);
				}
			}
		}

		/// <summary>
		/// 주어진 오브젝트에 바인딩된 ResourceValue를 가져옵니다.
		/// </summary>
		/// <param name="propertyObject">PropertyObject</param>
		/// <returns>리소스가 결합된 속성과 리소스 값을 튜플로 묶은 컬렉션 반환</returns>
		public static IEnumerable<(IProperty property, ResourceValue resourceValue)> EnumerateAllResourceProperties(this IProperty propertyObject)
		{
			if (propertyObject == null)
			{
				throw new ArgumentNullException("propertyObject");
			}

			return EnumerateAllResourcePropertiesImpl(propertyObject);
		}

		private static IEnumerable<(IProperty, ResourceValue)> EnumerateAllResourcePropertiesImpl(IProperty property)
		{
			var value = property.GetValue() as ResourceValue;

			if (value != null)
			{
				yield return ValueTuple.Create(property, value);
			}

			var propertyCollection = property as IPropertyCollection;

			if (propertyCollection == null)
			{
				yield break;
			}

			foreach (var property1 in propertyCollection.EnumerateAllProperties())
			{
				value = property1.GetValue() as ResourceValue;

				if (value != null)
				{
					yield return ValueTuple.Create(property1, value);
				}
			}
		}

		/// <summary>
		/// List리스트 아이템의 갯수를 구한다.
		/// </summary>
		/// <param name="propertyObject">PropertyObject</param>
		/// <param name="listPropertyFullName">리스트 프로퍼티 풀 네임</param>
		/// <returns>리스트 아이템 갯수</returns>
		/// <exception cref="ArgumentNullException">propertyObject or listPropertyFullName가 null인 경우 예외 발생</exception>
		/// <exception cref="InvalidOperationException">listPropertyFullname에 해당하는 프로퍼티를 찾지 못했거나 IListProperty 타입이 아닌 경우 예외 발생</exception>
		public static int GetListItemCount(this PropertyObject propertyObject, string listPropertyFullName)
		{
			if (propertyObject == null)
			{
				throw new ArgumentNullException("propertyObject");
			}

			if (listPropertyFullName == null)
			{
				throw new ArgumentNullException("listPropertyFullName");
			}

			var listProperty = propertyObject.GetProperty(listPropertyFullName) as IListProperty;

			if (listProperty == null)
			{
				throw new InvalidOperationException("Property not found or not of type IListProperty");
			}

			return listProperty.Count;
		}

		/// <summary>
		/// 리스트에 데이터를 추가한다.
		/// </summary>
		/// <param name="propertyObject">PropertyObject</param>
		/// <param name="listPropertyFullName">리스트 프로퍼티 풀 네임</param>
		/// <param name="count">생성할 아이템 갯수</param>
		/// <param name="propertyCopyOption">list, object인 경우 속성 복사 여부, 하위 아이템의 복사 여부</param>
		/// <exception cref="ArgumentNullException">propertyObject가 null인 경우 예외 발생</exception>
		/// <exception cref="InvalidOperationException">listPropertyFullname에 해당하는 프로퍼티를 찾지 못했거나 IListProperty 타입이 아닌 경우 예외 발생</exception>
		public static void AddListElement(this PropertyObject propertyObject, string listPropertyFullName, int count = 1, PropertyCopyOption propertyCopyOption = PropertyCopyOption.Default)
		{
			if (propertyObject == null)
			{
				throw new ArgumentNullException("propertyObject");
			}

			// listPropertyFullName is not null-checked here. What happens on null depends on
			// GetProperty, unlike the other list helpers.
			var listProperty = propertyObject.GetProperty(listPropertyFullName) as IListProperty;

			if (listProperty == null)
			{
				throw new InvalidOperationException("Property not found or not of type IListProperty");
			}

			// The count and copy option are passed through unchecked. Zero or negative values are
			// left to IListProperty.Add.
			listProperty.Add(count, propertyCopyOption);
		}

		/// <summary>
		/// 리스트에서 선택한 인덱스의 데이터를 제거한다.
		/// </summary>
		/// <param name="propertyObject">PropertyObject(interface)</param>
		/// <param name="listPropertyFullName">리스트 프로퍼티 풀 네임</param>
		/// <param name="index">시작 인덱스</param>
		/// <param name="count">제거할 아이템 갯수</param>
		/// <exception cref="ArgumentNullException">propertyObject or listPropertyFullName가 null인 경우 예외 발생</exception>
		/// <exception cref="InvalidOperationException">listPropertyFullname에 해당하는 프로퍼티를 찾지 못했거나 IListProperty 타입이 아닌 경우 예외 발생</exception>
		public static void RemoveListElement(this PropertyObject propertyObject, string listPropertyFullName, int index = 1, int count = 1)
		{
			if (propertyObject == null)
			{
				throw new ArgumentNullException("propertyObject");
			}

			if (listPropertyFullName == null)
			{
				throw new ArgumentNullException("listPropertyFullName");
			}

			var listProperty = propertyObject.GetProperty(listPropertyFullName) as IListProperty;

			if (listProperty == null)
			{
				throw new InvalidOperationException("Property not found or not of type IListProperty");
			}

			// The index defaults to 1, not 0, so the default call removes the second item. The
			// range is validated only by RemoveRange.
			listProperty.RemoveRange(index, count);
		}

		/// <summary>
		/// PropertyObject 안의 모든 leaf 속성들을 검색한다.
		/// </summary>
		/// <param name="propertyObject">PropertyObject</param>
		/// <param name="predicate">PropertyObject 내 검색 조건</param>
		/// <returns>조건을 만족하는 속성 반환</returns>
		public static IEnumerable<IProperty> EnumerateLeafProperties(this PropertyObject propertyObject, Func<IProperty, bool> predicate = null)
		{
			// The predicate is applied during the walk, before the type filter. A container that
			// fails it hides its single-value leaves even if they would match.
			return EnumerateAllProperties(propertyObject, predicate).OfType<ISingleValueProperty>();
		}

		/// <summary>
		/// PropertyObject 안의 모든 속성들을 검색한다.
		/// </summary>
		/// <param name="propertyObject">IPropertyObject</param>
		/// <param name="predicate">Predicate</param>
		/// <returns>조건을 만족하는 속성 반환</returns>
		/// <exception cref="ArgumentNullException">propertyObject가 null인 경우 예외 발생</exception>
		public static IEnumerable<IProperty> EnumerateAllProperties(this PropertyObject propertyObject, Func<IProperty, bool> predicate = null)
		{
			if (propertyObject == null)
			{
				throw new ArgumentNullException("propertyObject");
			}

			return EnumerateAllPropertiesCore(propertyObject.Properties, predicate);
		}

		/// <summary>
		/// PropertyObject 안의 모든 속성들을 검색한다.
		/// </summary>
		/// <param name="properties">Propertyies</param>
		/// <param name="predicate">Predicate</param>
		/// <returns>조건을 만족하는 속성 반환</returns>
		/// <exception cref="ArgumentNullException">properties가 null인 경우 예외 발생</exception>
		public static IEnumerable<IProperty> EnumerateAllProperties(this IEnumerable<IProperty> properties, Func<IProperty, bool> predicate = null)
		{
			if (properties == null)
			{
				throw new ArgumentNullException("properties");
			}

			return EnumerateAllPropertiesCore(properties, predicate);
		}

		private static IEnumerable<IProperty> EnumerateAllPropertiesCore(this IEnumerable<IProperty> properties, Func<IProperty, bool> predicate = null)
		{
			foreach (var property in properties)
			{
				// A rejected property is skipped along with its whole subtree, so the predicate
				// prunes branches rather than only filtering results. Each parent is yielded
				// before its children (pre-order).
				if (predicate != null && !predicate(property))
				{
					continue;
				}

				yield return property;

				// Any property that is itself a sequence of properties is descended into, with no
				// depth limit or cycle check.
				var properties1 = property as IEnumerable<IProperty>;

				if (properties1 != null)
				{
					foreach (var element in EnumerateAllPropertiesCore(properties1, predicate))
					{
						yield return element;
					}
				}
			}
		}

		/// <summary>
		/// PropertyObject 안의 children과 self를 검색한다.
		/// </summary>
		/// <param name="propertyObject">PropertyObject</param>
		/// <returns>Recurisve하게 검색한 모든 하위 Property 반환</returns>
		/// <exception cref="ArgumentNullException">propertyObject가 null이면 예외 발생</exception>
		public static IEnumerable<PropertyObject> EnumerateSelfAndAllChildren(this PropertyObject propertyObject)
		{
			if (propertyObject == null)
			{
				throw new ArgumentNullException("propertyObject");
			}

			return EnumerateSelfAndAllChildrenImpl(new[] { propertyObject });
		}

		private static IEnumerable<PropertyObject> EnumerateSelfAndAllChildrenImpl(IEnumerable<PropertyObject> propertyObjects)
		{
			foreach (var current in propertyObjects)
			{
				yield return current;
				// The walk is depth-first, with a parent always before its descendants. A deep
				// tree nests one iterator per level.
				foreach (var subchild in EnumerateSelfAndAllChildrenImpl(current.EnumerateChildren()))
					yield return subchild;
			}
		}

		/// <summary>
		/// 화면 요소의 ObjectType인지를 체크한다.
		/// </summary>
		/// <param name="objectType">ObjectType</param>
		/// <returns>화면 요소면 true, 아니면 false 반환</returns>
		public static bool IsScreenElementType(this ObjectType objectType)
		{
			switch (objectType)
			{
				// Screen-element kinds are those placed inside a screen. Container kinds are
				// classified by IsScreenType, and neither method covers the other's kinds.
				case ObjectType.LocalVariable:
				case ObjectType.GraphicObject:
				case ObjectType.Block:
				case ObjectType.ScriptSection:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// 화면 관련 ObjectType인지를 체크한다.
		/// </summary>
		/// <param name="objectType">ObjectType</param>
		/// <returns> 화면 관련 타입이면 true, 아니면 false 를 반환</returns>
		public static bool IsScreenType(this ObjectType objectType)
		{
			if (objectType == ObjectType.Screen
				|| objectType == ObjectType.Content
				|| objectType == ObjectType.MasterScreen
				|| objectType == ObjectType.CompoundObject)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// PropertyObject의 FullName을 분리한다. PropertyObject 의 FullName 의 구분자는 '.' 이다.
		/// </summary>
		/// <param name="objectFullName">objectFullName</param>
		/// <returns>객체의 분리된 이름 배열</returns>
		/// <exception cref="ArgumentNullException">objectFullName가 null이면 예외 발생</exception>
		public static string[] SplitObjectNames(this string objectFullName)
		{
			if (objectFullName == null)
			{
				throw new ArgumentNullException("objectFullName");
			}

			// Only the first character of the separator is used. Empty segments are kept, for
			// example "a..b" gives ["a", "", "b"].
			return objectFullName.Split(NameSeparator[0]);
		}

		/// <summary>
		/// objectNames를 PropertyObject의 FullName 의 구분자 '.' 으로 조합한다.
		/// </summary>
		/// <param name="objectNames">객체 이름 배열</param>
		/// <returns>Property 이름의 결합의 문자열</returns>
		/// <exception cref="ArgumentNullException">objectNames가 null이면 예외 발생</exception>
		public static string CombineNames(params string[] objectNames)
		{
			if (objectNames == null)
			{
				throw new ArgumentNullException("objectNames");
			}

			// Null entries in the array become empty segments, for example ("a", null, "b") gives
			// "a..b". An empty array gives "".
			return String.Join(NameSeparator, objectNames);
		}

		/// <summary>
		/// objectNames를 PropertyObject의 FullName 의 구분자 '.' 으로 조합한다.
		/// </summary>
		/// <param name="objectNames">객체 이름 배열</param>
		/// <returns>객체 이름 결합의 문자열</returns>
		/// <exception cref="ArgumentNullException">objectNames가 null이면 예외 발생</exception>
		public static string CombineObjectNames(this string[] objectNames)
		{
			if (objectNames == null)
			{
				throw new ArgumentNullException("objectNames");
			}

			return String.Join(NameSeparator, objectNames);
		}

		/// <summary>
		/// 객체의 이름(objectName)에 PropertyObject의 FullName 의 구분자 '.' 를 분리하여 다른 객체나 속성 이름을 덧붙인 FullName을 반환한다.
		/// </summary>
		/// <param name="objectName">객체 이름</param>
		/// <param name="objectOrPropertyName">객체나 이름</param>
		/// <returns>객체나 속성 이름의 결합으로 만들어진 Full Name 반환</returns>
		/// <exception cref="ArgumentNullException">objectName가 null이면 예외 발생</exception>
		public static string AppendObjectName(this string objectName, string objectOrPropertyName)
		{
			if (objectName == null)
			{
				throw new ArgumentNullException("objectName");
			}

			// An empty or null suffix returns objectName unchanged, so no trailing separator is
			// added. For example, "Obj" with "" stays "Obj", while "Obj" with "X" gives "Obj.X".
			if (String.IsNullOrEmpty(objectOrPropertyName))
			{
				return objectName;
			}

			return objectName + NameSeparator + objectOrPropertyName;
		}

		/// <summary>
		/// PropertyObject의 주어진 이름의 Property의 ISingleValueProperty의 값을 찾아 반환. 단일 값 Property가 아니거나 타입이 안 맞거나 없으면 주어진 기본 값을 반환.
		/// </summary>
		/// <typeparam name="T">속성의 값에 해당하는 제너릭 타입</typeparam>
		/// <param name="propertyObject">PropertyObject</param>
		/// <param name="propertyFullName">속성의 FullName</param>
		/// <param name="defaultValue">기본값</param>
		/// <returns>property에 해당 속성을 반환하며 해당 속성이 없으면 defaultValue 반환</returns>
		public static T GetValueOrDefault<T>(this PropertyObject propertyObject, string propertyFullName, T defaultValue = default)
		{
			T value;

			// The nulls that TryGetValue rejects still throw here. Only a lookup or conversion
			// failure gives defaultValue.
			return TryGetValue<T>(propertyObject, propertyFullName, out value) ? value : defaultValue;
		}

		/// <summary>
		/// PropertyObject의 주어진 이름의 Property의 ISingleValueProperty의 값을 찾아 반환. 단일 값 Property가 아니면 실패.
		/// </summary>
		/// <typeparam name="T">속성의 값에 해당하는 제너릭 타입</typeparam>
		/// <param name="propertyObject">PropertyObject</param>
		/// <param name="propertyFullName">속성의 FullName</param>
		/// <param name="value">속성의 값</param>
		/// <returns> 속성에 대한 값을 추출에 성공했는지 여부, key에 해당하는 property가 ISingleValueProperty가 아니거나 타입 변환이 실패하면 false 반환</returns>
		/// <exception cref="ArgumentNullException">propertyObject or propertyFullName가 null이면 예외 발생</exception>
		public static bool TryGetValue<T>(this PropertyObject propertyObject, string propertyFullName, out T value)
		{
			if (propertyObject == null)
			{
				throw new ArgumentNullException("propertyObject");
			}

			if (propertyFullName == null)
			{
				throw new ArgumentNullException("propertyFullName");
			}

			var property = propertyObject.GetProperty(propertyFullName);
			var singleValueProperty = property as ISingleValueProperty;

			if (singleValueProperty == null)
			{
				// A property that holds no single value, such as a list or object, can still
				// succeed when T is that property's own type. For example, T = IListProperty
				// returns the list property itself. A missing property (null) fails here, because
				// `null is T` is false.
				if (property is T)
				{
					var t = (T)(object)property;
					value = t;
					return true;
				}

				value = default(T);
				return false;
			}

			// A conversion failure returns false without throwing, and GetValueOrDefault relies on
			// this to fall back to its default.
			return PrimitiveValueConverter.TryConvert<T>(singleValueProperty.GetValue(), out value);
		}

		/// <summary>
		/// Kinds absent from the map, such as Block or ScriptSection, give null rather than
		/// throwing, so callers must handle null.
		/// </summary>
		public static string GetObjectIdentifier(ObjectType objectType)
		{
			string key;

			if (!TypeIdentifierMap.TryGetValue(objectType, out key))
			{
				return null;
			}

			return key;
		}

		/// <summary>
		/// PropertyObject의 애니메이션/금지 속성 값들 중에서 조건식이 발동된 값들만 찾아서 변경된 값으로 반환
		/// </summary>
		/// <param name="propertyObject">대상 PropertyObject</param>
		/// <param name="subType">GraphicObject의 type</param>
		/// <param name="conditionChecker">IconditionChecker</param>
		/// <param name="storeInfo">StoreInfo</param>
		/// <param name="predicate">추가로 필터링을 거칠 조건</param>
		/// <returns>유효성 검사가 끝난 속성 목록</returns>
		public static IAsyncEnumerable<object> GetAvailablePropertyValue(this PropertyObject propertyObject, string subType, IConditionChecker conditionChecker,
			StoreInfo storeInfo, Predicate<PropertyStatusInfo> predicate)
		{
			if (propertyObject == null)
			{
				throw new ArgumentNullException("propertyObject");
			}

			if (conditionChecker == null)
			{
				throw new ArgumentNullException("conditionChecker");
			}

			return GetAvailablePropertyValueInternal(propertyObject, subType, conditionChecker, storeInfo, predicate);
		}

		/// <summary>
		/// The body runs only when enumeration starts. The null checks stay in the non-async
		/// wrapper so that they throw at call time.
		/// </summary>
		private static async IAsyncEnumerable<object> GetAvailablePropertyValueInternal(PropertyObject propertyObject, string subType, IConditionChecker conditionChecker,
			StoreInfo storeInfo, Predicate<PropertyStatusInfo> predicate)
		{
			// The names are streamed and each value is read as its name arrives, so values reflect
			// the object's state at the moment of each step.
			var enumerable = GetAvailablePropertyNamesInternal(propertyObject, subType, conditionChecker, storeInfo, predicate).ConfigureAwait(false);
			await foreach (var p in enumerable)
			{
				yield return propertyObject.GetValue(p);
			}
		}

		/// <summary>
		/// PropertyObject의 애니메이션/금지 속성 목록 중에서 조건식이 발동된 속성만 찾아서 변경된 property full name 목록으로 반환
		/// </summary>
		/// <param name="propertyObject">대상 PropertyObject</param>
		/// <param name="subType">GraphicObject의 type</param>
		/// <param name="conditionChecker">IconditionChecker</param>
		/// <param name="storeInfo">StoreInfo</param>
		/// <param name="predicate">추가로 필터링을 거칠 조건</param>
		/// <returns>유효성 검사가 끝난 속성 목록</returns>
		public static IAsyncEnumerable<string> GetAvailablePropertyNames(this PropertyObject propertyObject, string subType,
			IConditionChecker conditionChecker, StoreInfo storeInfo, Predicate<PropertyStatusInfo> predicate)
		{
			if (propertyObject == null)
			{
				throw new ArgumentNullException("propertyObject");
			}

			if (conditionChecker == null)
			{
				throw new ArgumentNullException("conditionChecker");
			}

			return GetAvailablePropertyNamesInternal(propertyObject, subType, conditionChecker, storeInfo, predicate);
		}

		/// <summary>
		/// The whole status result is awaited once before the first name is yielded. Cancellation
		/// and streaming cover only the filtering, not the lookup.
		/// </summary>
		private static async IAsyncEnumerable<string> GetAvailablePropertyNamesInternal(PropertyObject propertyObject, string subType,
			IConditionChecker conditionChecker, StoreInfo storeInfo, Predicate<PropertyStatusInfo> predicate)
		{
			// An empty or null subType falls back to the object's own SubType. The status lookup
			// is keyed by type, subtype and UniqueId, and storeInfo is passed through unchecked.
			var retVal = await conditionChecker.GetPropertiesWithStatusAsync(new ObjectInfo(propertyObject.Type,
				string.IsNullOrEmpty(subType) ? propertyObject.SubType : subType,
				propertyObject.UniqueId), storeInfo).ConfigureAwait(false);

			// Only entries whose PropertyStatus is None pass. The predicate runs only on those, so
			// it never sees other statuses. A null predicate throws on the first such entry,
			// because the public methods do not check it.
			foreach (var propertyName in from item in retVal
										 where item.Value.PropertyStatus == PropertyStatus.None
										 where predicate(item.Value)
										 select item.Value.PropertyDefinition.PropertyFullName)
			{
				yield return propertyName;
			}
		}
	}
}
