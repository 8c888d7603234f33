// Stand-in for UnityEngine.AndroidJavaObject (engine API): no Java runtime here, so calls are recorded and answered with default values as an absent plugin would.
using System.Collections.Generic;

namespace UnityEngine
{
	public class AndroidJavaObject
	{
		public static readonly List<string> Calls = new List<string>();

		readonly string className;

		public AndroidJavaObject(string className, params object[] args)
		{
			this.className = className;
			Calls.Add("new " + className);
		}

		public void Call(string methodName, params object[] args)
		{
			Calls.Add(className + "." + methodName);
		}

		public ReturnType Call<ReturnType>(string methodName, params object[] args)
		{
			Calls.Add(className + "." + methodName);
			return default(ReturnType);
		}
	}
}
