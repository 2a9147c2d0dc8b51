/*
 * Kills the player when any collider tagged Player enters this box collider, which Awake moves
 * onto the Trigger layer.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
[ExecuteInEditMode]
public class DeathTrigger: MonoBehaviour {

	[System.NonSerialized]
	public BoxCollider trigger;
	public void Awake() {
		gameObject.layer = LayerMask.NameToLayer("Trigger");
	}

	public void Update() {
	}

	public void OnTriggerEnter(Collider col) {
		if (col.tag == "Player") {
			col.transform.root.GetComponent<Player>().Die();
		}
	}
}
