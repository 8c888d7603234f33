/*
 * Stores named morph animations, each a list of per-channel curves whose index matches a
 * MorphAnimator channel. GetMorph returns the first entry with an equal Name, or null.
 */
using UnityEngine;
using System.Collections.Generic;

public class MorphDatabase : MonoBehaviour
{
	[HideInInspector]
	public string InputDirectory;
	
	[HideInInspector]
	public string InputDirectory2;
	
    public List<MorphFile> morphFiles;
	
	public MorphFile GetMorph(string name)
	{
        foreach(MorphFile morph in morphFiles)
        {
            if(morph.Name == name)
                return morph;
        }
		
		return null;
	}
	
	[System.Serializable]
	public class MorphFile
	{
		public string			Name;
		
		public List<MegaBezFloatKeyControl> channelAnimations = new List<MegaBezFloatKeyControl>();
	}
}
