/*
 * Sets Main.menuState to MenuState.NextMap when an object tagged "Player" enters its box trigger.
 * Awake puts the object on the "Trigger" layer.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
[ExecuteInEditMode]
public class NextMapTrigger : MonoBehaviour
{
    [System.NonSerialized]
    public BoxCollider trigger;

    public void Awake()
    {
        gameObject.layer = LayerMask.NameToLayer("Trigger");
    }

    public void Update()
    {
    }

    public void OnTriggerEnter(Collider col)
    {
        if (col.tag == "Player")
        {
            Main.menuState = MenuState.NextMap;
        }
    }
}
