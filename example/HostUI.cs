using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Example
{
	/// <summary>
	/// A button's OnClick call as a scene or prefab file holds it: a method of a component and an
	/// argument, both in the button's own object tree, so that a copy made by Instantiate calls the
	/// copies (a panel's slots and tiles are copies of a first one). The stand-in's UnityEvent keeps
	/// only the listeners that code adds, which a copy does not get.
	/// </summary>
	public class ClickCall : MonoBehaviour
	{
		public MonoBehaviour target;
		public string method;
		public Object argument;

		void Awake()
		{
			GetComponent<Button>().onClick.AddListener(() => target.SendMessage(method, argument));
		}
	}

	/// <summary>
	/// Buttons chained as Build.Chain does, for a screen whose buttons the game makes, hides or
	/// turns off at run time (a scene's chain names neither copies nor skips hidden ones): once a
	/// frame, the active and interactable buttons under the given parts, in that order. When the
	/// selected one goes off (the price once bought, a page button at the last page, a closed
	/// offer), the next one still on is selected, so keys go on.
	/// </summary>
	public class ChainActive : MonoBehaviour
	{
		public Transform[] parts;

		Selectable[] mChain = new Selectable[0];
		int mSelected = -1;

		void LateUpdate()
		{
			EventSystem events = EventSystem.current;
			if (events != null && mSelected >= 0 && !On(mChain[mSelected]))
			{
				Selectable next = mChain.Skip(mSelected + 1).Concat(mChain.Take(mSelected).Reverse()).FirstOrDefault(On);
				if (next != null)
				{
					events.SetSelectedGameObject(next.gameObject);
				}
			}
			mChain = parts.Where(part => part != null).SelectMany(part => part.GetComponentsInChildren<Selectable>()).Where(On).ToArray();
			Build.Chain(mChain);
			mSelected = events != null ? System.Array.FindIndex(mChain, item => item.gameObject == events.currentSelectedGameObject) : -1;
		}

		static bool On(Selectable item)
		{
			return item != null && item.IsActive() && item.IsInteractable();
		}
	}
}
