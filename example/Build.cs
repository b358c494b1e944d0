using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Example
{
	/// <summary>
	/// What the editor does when a scene or a prefab is made: objects under their parents, their
	/// components, and the serialized fields (private ones too) set.
	/// </summary>
	public static class Build
	{
		const BindingFlags kFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		public static GameObject Obj(string name, Transform parent = null)
		{
			GameObject go = new GameObject(name);
			if (parent != null)
			{
				go.transform.SetParent(parent, false);
			}
			return go;
		}

		public static GameObject Obj(string name, Transform parent, Vector3 localPosition)
		{
			GameObject go = Obj(name, parent);
			go.transform.localPosition = localPosition;
			return go;
		}

		/// <summary>
		/// A child object with one component.
		/// </summary>
		public static T Child<T>(string name, Transform parent) where T : Component
		{
			return Obj(name, parent).AddComponent<T>();
		}

		/// <summary>
		/// Sets a serialized field by name, looking through the base classes as well.
		/// </summary>
		public static T Set<T>(T target, string field, object value)
		{
			for (Type type = target.GetType(); type != null; type = type.BaseType)
			{
				FieldInfo info = type.GetField(field, kFields);
				if (info != null)
				{
					info.SetValue(target, value);
					return target;
				}
			}
			throw new ArgumentException(target.GetType().Name + " has no field " + field);
		}

		public static V Get<V>(object target, string field)
		{
			for (Type type = target.GetType(); type != null; type = type.BaseType)
			{
				FieldInfo info = type.GetField(field, kFields);
				if (info != null)
				{
					return (V)info.GetValue(target);
				}
			}
			throw new ArgumentException(target.GetType().Name + " has no field " + field);
		}

		public static T Asset<T>(string name) where T : ScriptableObject
		{
			T asset = ScriptableObject.CreateInstance<T>();
			asset.name = name;
			return asset;
		}

		// ------------------------------------------------------------ UI

		public static Canvas Canvas(string name, Transform parent = null)
		{
			GameObject go = Obj(name, parent);
			go.AddComponent<RectTransform>();
			Canvas canvas = go.AddComponent<Canvas>();
			go.AddComponent<CanvasGroup>();
			return canvas;
		}

		public static GameObject Panel(string name, Transform parent)
		{
			GameObject go = Obj(name, parent);
			go.AddComponent<RectTransform>();
			return go;
		}

		public static Text Label(string name, Transform parent, string text = "")
		{
			GameObject go = Panel(name, parent);
			Text label = go.AddComponent<Text>();
			label.text = text;
			return label;
		}

		public static Image Image(string name, Transform parent)
		{
			return Panel(name, parent).AddComponent<Image>();
		}

		/// <summary>
		/// A button with its label; the click is the persistent call the scene holds.
		/// </summary>
		public static Button Button(string name, Transform parent, UnityAction onClick, string caption = null)
		{
			GameObject go = Panel(name, parent);
			go.AddComponent<Image>();
			Button button = go.AddComponent<Button>();
			if (onClick != null)
			{
				button.onClick.AddListener(onClick);
			}
			Label("Text", go.transform, caption ?? name);
			return button;
		}

		/// <summary>
		/// Up and down (and left and right) lead from each button to the next one.
		/// </summary>
		public static void Chain(params Selectable[] items)
		{
			for (int i = 0; i < items.Length; ++i)
			{
				Navigation nav = new Navigation();
				nav.mode = Navigation.Mode.Explicit;
				nav.selectOnUp = nav.selectOnLeft = i > 0 ? items[i - 1] : null;
				nav.selectOnDown = nav.selectOnRight = i + 1 < items.Length ? items[i + 1] : null;
				items[i].navigation = nav;
			}
		}
	}
}
