/*
 * Turns this object toward the assigned car transform in every LateUpdate, after movement has run,
 * and does nothing while no car is set.
 */
using EasyEditor;
using UnityEngine;

public class CarTestCamera : MonoBehaviour
{
    public Transform carTransform;

    [Inspector]
    public void LookAtCar()
    {
        if (carTransform == null)
        {
            return;
        }
        
        transform.LookAt(carTransform);
    }

    
	public void LateUpdate ()
	{	    
        LookAtCar();
	}
}
