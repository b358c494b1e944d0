/*
 * Holds inspector references for the achievement list screen. AchievementUIElement reads
 * scrollBar, numElements and UICam from it to keep the selected entry in view.
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UniRx;

using Object = UnityEngine.Object;

public class AchievementUI :  MonoBehaviour {

	#region Fields

	public Scrollbar						scrollBar;
	public GameObject						AchievementUnLockedPrefab;
	public GameObject						AchievementLockedPrefab;
	public Button							BackButton;
	public Button							AchButton;
	public Camera							UICam;
	public int								numElements;
	public RectTransform					panelTop;
	public SelectionRememberer				remembererBottom;
	public SelectionRememberer				remembererTop;
	public SelectionRememberer				remembererTop2;

	#endregion
}
