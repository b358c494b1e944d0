using UnityEngine;

public static class DataViewExtensions
{
    /// <summary>
    /// Finds a view of a data object: the component T on the object or one of its descendants
    /// (inactive ones too) named name, or on any of them when name is null. Returns null when
    /// there is none.
    /// </summary>
    public static T GetDataView<T>(this GameObject dataObject, string name)
    {
        foreach (T view in dataObject.GetComponentsInChildren<T>(true))
        {
            Component component = view as Component;
            if (name == null || (component != null && component.name == name))
            {
                return view;
            }
        }

        return default(T);
    }
}
