/*
 * Shifts rootPivot after each late update of the AnimationPlayer; Awake records the grandparent's
 * position in rootPivot's parent space as the focus point and installs the callback. States
 * weighing 0.001 or less are skipped, and with none left rootPivot is untouched.
 */
using UnityEngine;

public class AnimationAligner : MonoBehaviour {
	public AnimationPlayer animationPlayer;
	public Transform gamePivot, rootPivot;
	Vector3 focusPoint;

	// Use this for initialization
	void Awake () {

		focusPoint = rootPivot.parent.InverseTransformPoint(rootPivot.parent.parent.position);

		animationPlayer.OnLateUpdate = OnLateUpdate;
	}

	void OnLateUpdate() {
		var totalWeight = 0f;

		foreach(AnimationPlayer.AnimState state in animationPlayer.States) {
			if(state.State.weight <= 0.001f)
				continue;

			totalWeight += state.State.weight;

		}

		if(totalWeight>0f) {

			var ogPosition = gamePivot.localPosition;
			
			// Normalises weights, e.g. 0.6 and 0.2 sum to 0.8, giving factor 1.25 and shares 0.75
			// and 0.25.
			totalWeight = 1f/totalWeight;
			
			Vector3 offset = new Vector3(0f,0f,0f);
			Vector3 newPosition = rootPivot.localPosition;
			
			foreach(AnimationPlayer.AnimState state in animationPlayer.States) {
				if(state.State.weight <= 0.001f)
					continue;
				
				offset = new Vector3(0f,0f,0f);

				offset = focusPoint-ogPosition;
				
				var w = state.State.weight*totalWeight;
				
				offset *= w;
				
				newPosition +=offset;
				
			}

			rootPivot.localPosition = newPosition;

		}

	}
}
