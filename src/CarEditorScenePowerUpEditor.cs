/*
 * Runtime GUI for placing power-up models on a car. Picking a power-up from a grid spawns a copy
 * of its prefab and applies the placement already saved for carMesh's name. Its top-level children
 * can then be adjusted, and Save writes their local transforms back into the PowerUpInfo as that
 * model's anchor list. Reset restores the prefab's own child transforms.
 */
using UnityEngine;
using Object = UnityEngine.Object;
using System.Collections.Generic;
using System.Linq;

public class CarEditorScenePowerUpEditor : MonoBehaviour {
    public Transform carMesh;
    public PowerUpCollection powerUps;

    private int mSelectedId = -1;
    private PowerUpInfo mSelected;
    private GameObject mPowerUpPrefab;

    void OnGUI () {
        if(powerUps == null) {
            return;
        }
        var powerUpsArray = powerUps.GetObjects();
        string[] powerUpsNames = powerUpsArray.Select(o => o.name).ToArray();
        // Eight buttons per row, 50 pixels per row: 10 power-ups need ceil(10/8) = 2 rows, or 100
        // pixels. mSelectedId starts at -1, so no button is selected until the first click.
        var newSelected = GUI.SelectionGrid(new Rect(20, 20, Screen.width-20, Mathf.Ceil((float)powerUpsNames.Length/8) * 50), mSelectedId, powerUpsNames, 8);
        if(newSelected != mSelectedId) {
            SelectPowerUp(powerUpsArray[newSelected]);
            mSelectedId = newSelected;
        }

        int w = 150;
        int h = 50;
        if (GUI.Button(new Rect(20, Screen.height - 20 - h, w, h), "Save")) {
            SaveToObject();
        }
        if (GUI.Button(new Rect(Screen.width - 20 - w, Screen.height - 20 - h, w, h), "Reset")) {
            ResetToPrefabTransforms();
        }
    }

    /// <summary>
    /// Replaces any previous copy, then spawns a new one at the origin and strips its IPowerUp
    /// component.
    /// </summary>
    private void SelectPowerUp(PowerUpInfo powerUp) {
        if(mPowerUpPrefab != null) {
            Destroy(mPowerUpPrefab.gameObject);
            mPowerUpPrefab = null;
        }

        mSelected = powerUp;
        if (powerUp.prefab == null) {
            return;
        }

        mPowerUpPrefab = Instantiate(powerUp.prefab, Vector3.zero, Quaternion.identity);
        mPowerUpPrefab.transform.localScale = Vector3.one;
        Destroy(mPowerUpPrefab.GetComponent<IPowerUp>() as Object);

        PowerUpInfo.AnchorListForModel modelAnchors = null;
        if (powerUp.anchorsForModels != null) {
            modelAnchors = powerUp.anchorsForModels.Where(l => l.modelId == carMesh.name).FirstOrDefault();
        }
        List<Transform> rootLevelTransforms = new List<Transform>();
        for (int i = 0; i < mPowerUpPrefab.transform.childCount; ++i) {
            Transform child = mPowerUpPrefab.transform.GetChild(i);
            rootLevelTransforms.Add(child);
            // Only direct children stay editable; everything below them is locked, because anchors
            // are stored per direct child.
            foreach (var t in child.GetComponentsInChildren<Transform>().Where<Transform>(c => c != child)) {
                t.gameObject.hideFlags = HideFlags.NotEditable;
            }
            // find modelAnchor for current object
            PowerUpInfo.Anchor modelAnchor = null;
            if(modelAnchors != null && modelAnchors.anchors != null) {
                modelAnchor = modelAnchors.anchors.Where(a => a.name == child.name).FirstOrDefault();
            }
            if(modelAnchor != null) {
                child.localPosition = modelAnchor.position;
                child.localRotation = modelAnchor.rotation;
                child.localScale = modelAnchor.scale;
            }
        }

        var rootLevelNames = rootLevelTransforms.Select(t => t.name);
        // Anchors are matched to children by name, so duplicate names are rejected. The copy is
        // discarded, leaving mSelected set but nothing for Save or Reset to act on.
        if(rootLevelNames.Count() != rootLevelNames.Distinct().Count()) {
            Debug.LogError("Root level transforms must have unique names!");
            Destroy(mPowerUpPrefab.gameObject);
            mPowerUpPrefab = null;
            return;
        }
    }

    /// <summary>
    /// Returns the copy to the origin and copies each original child's local transform onto the
    /// same-named child of the copy.
    /// </summary>
    private void ResetToPrefabTransforms () {
        if(mPowerUpPrefab == null) {
            return;
        }

        mPowerUpPrefab.transform.localPosition = Vector3.zero;
        mPowerUpPrefab.transform.localRotation = Quaternion.identity;
        mPowerUpPrefab.transform.localScale = Vector3.one;

        for (int i = 0; i < mSelected.prefab.transform.childCount; ++i) {
            Transform original = mSelected.prefab.transform.GetChild(i);
            Transform modified = mPowerUpPrefab.transform.Find(original.name);
            if(modified != null) {
                modified.localPosition = original.localPosition;
                modified.localRotation = original.localRotation;
                modified.localScale = original.localScale;
            }
        }
    }

    /// <summary>
    /// Keeps one anchor list per car model name: an existing list for carMesh.name is replaced
    /// whole, otherwise a new one is appended.
    /// </summary>
    private void SaveToObject() {
        if(mPowerUpPrefab == null || mSelected == null || carMesh == null) {
            return;
        }

        var anchorList = new PowerUpInfo.AnchorListForModel();
        anchorList.modelId = carMesh.name;
        // store prefab transforms
        Transform root = mPowerUpPrefab.transform;
        for (int i = 0; i < root.childCount; ++i) {
            Transform current = root.GetChild(i);
            anchorList.anchors.Add(new PowerUpInfo.Anchor { name = current.name, position = current.localPosition, rotation = current.localRotation, scale = current.localScale });
        }

        if(mSelected.anchorsForModels == null) {
            mSelected.anchorsForModels = new List<PowerUpInfo.AnchorListForModel>();
        }

        var existingIndex = mSelected.anchorsForModels.FindIndex(l => l.modelId == anchorList.modelId);
        if(existingIndex != -1) {
            mSelected.anchorsForModels[existingIndex] = anchorList;
        }
        else {
            mSelected.anchorsForModels.Add(anchorList);
        }
    }
}
