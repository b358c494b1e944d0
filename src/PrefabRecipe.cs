/*
 * ScriptableObject asset holding two GameObject references: source and template.
 */
using UnityEngine;

public class PrefabRecipe : ScriptableObject {
    public GameObject source;
    public GameObject template;


}
