/*
 * Switches its own GameObject off as soon as it wakes.
 */
using UnityEngine;

public class EditorObject : MonoBehaviour
{
		private void Awake()
		{
				gameObject.SetActive(false);
		}
}
