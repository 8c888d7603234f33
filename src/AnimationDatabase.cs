/*
 * Keeps an inspector-edited list of animation entries, each pairing a clip with a name, blend
 * time, position offsets, per-axis velocity curves and optional morph names. AttachToAnimation
 * adds each entry's clip to a Unity Animation component under the entry name. If a morph database
 * is set, it also resolves the entry's morph names to morph files and builds a name lookup once.
 * DetachFromAnimation removes those clips and drops the lookup, so GetAnimation returns null until
 * the next attach.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class AnimationDatabase : MonoBehaviour
{
	[Serializable]
	public class AnimationEntry
	{
		public AnimationClip clip;
		public string name;
		public float blendDuration;
		public Vector3 boardLocalPosition;
		public Vector3 bipLocalPosition;
		public Vector3 gamePivotPosition;
		public bool hasGamePivot;
		public bool gamePivotDoesNotMove;
		public AnimationCurve velocityX;
		public AnimationCurve velocityY;
		public AnimationCurve velocityZ;
		public bool MovePlayer;

		public string morphAnimation;
		public float morphStartFrame;
		public float morphEndFrame;
		[NonSerialized] public MorphDatabase.MorphFile morphFile;

		// only used in crossfades
		public List<string> additionalMorphAnimations = new List<string>();
		[NonSerialized] public MorphDatabase.MorphFile[] additionalMorphFiles;

		public Alignment alignment;

		/// <summary>
		/// Samples all three axis curves at the same time. An unassigned curve throws a
		/// NullReferenceException.
		/// </summary>
		public Vector3 GetVelocity(float time)
		{
			return new Vector3(velocityX.Evaluate(time), velocityY.Evaluate(time), velocityZ.Evaluate(time));
		}
	}

	public enum Alignment
	{
		Board = 0,
		Bip = 1,
		BipNoY = 2, // Y = 0
		BipBoardY = 3, // Y = Board.Y
		GamePivot = 4,
		BipGamePivotY = 5, // Y = GamePivot.Y
	}

	public GameObject referenceModel;
	public MorphDatabase morphDatabase;

	public List<AnimationEntry> animations = new List<AnimationEntry>();

	Dictionary<string, AnimationEntry> animationDic;

	public void AttachToAnimation( Animation animation )
	{
		foreach ( AnimationEntry e in animations )
		{
			if ( e.clip == null )
			{
				continue;
			}

			animation.AddClip( e.clip, e.name );
		}

		if ( morphDatabase != null )
		{
			foreach ( AnimationEntry e in animations )
			{
				// Morph files are resolved again on every attach, overwriting earlier results. An
				// empty morph name gives null instead of a lookup.
				e.morphFile = string.IsNullOrEmpty( e.morphAnimation ) ? null : morphDatabase.GetMorph( e.morphAnimation );

				if ( e.additionalMorphAnimations.Count > 0 )
				{
					// The array is only reallocated when there are names. An entry with an empty
					// list keeps whatever array it already had.
					e.additionalMorphFiles = new MorphDatabase.MorphFile[e.additionalMorphAnimations.Count];

					for ( int i = 0; i < e.additionalMorphAnimations.Count; ++i )
					{
						e.additionalMorphFiles[i] = string.IsNullOrEmpty( e.additionalMorphAnimations[i] ) ? null : morphDatabase.GetMorph( e.additionalMorphAnimations[i] );
					}
				}
			}
		}

		// The lookup includes entries without clips. Dictionary.Add throws on a duplicate name or
		// a null name, so names must be unique and set.
		if ( animationDic == null )
		{
			animationDic = new Dictionary<string, AnimationEntry>();

			for ( int i = 0; i < animations.Count; ++i )
				animationDic.Add( animations[i].name, animations[i] );
		}
	}

	public void DetachFromAnimation( Animation animation )
	{
		foreach ( AnimationEntry e in animations )
		{
			if ( e.clip == null )
			{
				continue;
			}

			animation.RemoveClip( e.name );
		}

		// Drops the lookup, so a later Attach rebuilds it.
		animationDic = null;
	}

	public AnimationEntry GetAnimation( string name )
	{
		if ( animationDic == null )
			return null;

		AnimationEntry ret;
		if ( animationDic.TryGetValue( name, out ret ) == false )
			ret = null;

		return ret;
	}

	/// <summary>
	/// Throws a NullReferenceException for an unknown name, when not attached, or when the entry
	/// has no clip.
	/// </summary>
	public float GetDuration( string name )
	{
		return GetAnimation( name ).clip.length;
	}
}
