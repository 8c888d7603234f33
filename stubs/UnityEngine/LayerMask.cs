// Stand-in for UnityEngine.LayerMask (engine API): layer bit masks and the project's layer names.
using System;

namespace UnityEngine
{
	public struct LayerMask
	{
		/// <summary>
		/// Names are fixed here; Unity reads them from the project's layer settings.
		/// </summary>
		private static readonly string[] s_Names = new string[]
		{
			"Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
			"Player", "GamePlayCollision", "GamePlayPickup", "GamePlayTrigger", "GUIClipping"
		};

		private int m_Mask;

		public static implicit operator int(LayerMask mask) { return mask.m_Mask; }

		public static implicit operator LayerMask(int intVal)
		{
			LayerMask mask = new LayerMask();
			mask.m_Mask = intVal;
			return mask;
		}

		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName))
			{
				return -1;
			}
			return Array.IndexOf(s_Names, layerName);
		}
	}
}
