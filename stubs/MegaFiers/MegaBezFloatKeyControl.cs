// Stand-in for MegaFiers' MegaBezFloatKeyControl: a float track of keys at Times, evaluated as cubic Bezier segments from each key's value and tangents.
using System;

[Serializable]
public class MegaBezFloatKey
{
	public float val;
	public float intan;
	public float outtan;
}

[Serializable]
public class MegaBezFloatKeyControl : MegaControl
{
	public MegaBezFloatKey[] Keys;

	public override float GetFloat(float time)
	{
		if (Keys == null || Keys.Length == 0)
		{
			return 0.0f;
		}
		if (Times.Length == 1 || Keys.Length == 1 || time <= Times[0])
		{
			return Keys[0].val;
		}
		int last = Math.Min(Times.Length, Keys.Length) - 1;
		if (time >= Times[last])
		{
			return Keys[last].val;
		}
		int key = Math.Min(GetKey(time), last - 1);
		lastkey = key;
		lasttime = time;
		float span = Times[key + 1] - Times[key];
		float u = span > 0.0f ? (time - Times[key]) / span : 0.0f;
		float v = 1.0f - u;
		float p0 = Keys[key].val;
		float p1 = p0 + Keys[key].outtan;
		float p3 = Keys[key + 1].val;
		float p2 = p3 + Keys[key + 1].intan;
		return v * v * v * p0 + 3.0f * v * v * u * p1 + 3.0f * v * u * u * p2 + u * u * u * p3;
	}
}
