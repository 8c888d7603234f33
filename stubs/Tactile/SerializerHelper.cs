// Stand-in for the maker's SerializerHelper: a game element's extra values kept as a flat list of floats.
using System.Collections.Generic;
using UnityEngine;

public class SerializerHelper
{
	private List<float> floats;
	private int position;

	public void SetLists(List<float> floats)
	{
		this.floats = floats;
		position = 0;
	}

	public void BeginLoad()
	{
		position = 0;
	}

	public float LoadFloat()
	{
		return floats != null && position < floats.Count ? floats[position++] : 0f;
	}

	public int LoadInt()
	{
		return Mathf.RoundToInt(LoadFloat());
	}

	public Bounds LoadBounds()
	{
		Vector3 center = new Vector3(LoadFloat(), LoadFloat(), LoadFloat());
		Vector3 size = new Vector3(LoadFloat(), LoadFloat(), LoadFloat());
		return new Bounds(center, size);
	}

	public void Save(int value)
	{
		Add(value);
	}

	public void Save(ref Bounds value)
	{
		Add(value.center.x);
		Add(value.center.y);
		Add(value.center.z);
		Add(value.size.x);
		Add(value.size.y);
		Add(value.size.z);
	}

	private void Add(float value)
	{
		if (floats == null)
		{
			floats = new List<float>();
		}
		floats.Add(value);
	}
}
