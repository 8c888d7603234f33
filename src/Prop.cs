/*
 * Game element with no behaviour of its own beyond GameElementTraits.
 */
using UnityEngine;

public class Prop : GameElementTraits
{
	
}
