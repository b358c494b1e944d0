/*
 * An empty component: the constructor and Start do nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class GameUI : MonoBehaviour
{
	public GameUI()
	{
	}

	private void Start()
	{
	}
}
