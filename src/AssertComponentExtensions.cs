using UnityEngine;

public static class AssertComponentExtensions {

    /// <summary>
    /// GetComponent&lt;T&gt;() that throws when the object has no such component.
    /// </summary>
    public static T AssertComponent<T>(this GameObject gameObject) {
        T component = gameObject.GetComponent<T>();
        if (IsMissing(component)) {
            throw new System.Exception("Cannot find component " + typeof(T).Name + " on object " + gameObject.name);
        }
        return component;
    }

    /// <summary>
    /// GetComponent&lt;T&gt;() on the component's object that throws when there is no such component.
    /// </summary>
    public static T AssertComponent<T>(this Component component) {
        return component.gameObject.AssertComponent<T>();
    }

    private static bool IsMissing<T>(T component) {
        if (component == null) {
            return true;
        }
        // A destroyed (or engine "fake null") component only compares equal to null as an Object.
        UnityEngine.Object obj = component as UnityEngine.Object;
        return !object.ReferenceEquals(obj, null) && obj == null;
    }
}
