using UnityEngine;

public class CheckpointTrigger : MonoBehaviour {

    //Notifies the game manager when the player reaches a checkpoint.
	void OnTriggerEnter(Collider otherCollider) {
        // Only colliders on layer 8 count; everything else entering the trigger is ignored.
        if (otherCollider.gameObject.layer == 8) {
            GameManager.manager.CheckpointTriggered(transform);
        }
    }
}
