using UnityEngine;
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
}
