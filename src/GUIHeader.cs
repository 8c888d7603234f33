/*
 * Attribute holding a title; it tags the first field of each group in SoundDatabase.
 */
using UnityEngine;

public class GUIHeader : System.Attribute
{
	public string title;
	
	public GUIHeader(string s){
		title = s;
	}
}
