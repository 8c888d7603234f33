// Stand-in for Prime31.AbstractManager and Prime31.P31Error (plugin manager base and plugin error).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
	public class AbstractManager : MonoBehaviour
	{
		static GameObject managerObject;

		public static void initialize(Type type)
		{
			if (managerObject == null)
			{
				managerObject = new GameObject("prime31");
				DontDestroyOnLoad(managerObject);
			}
			if (managerObject.GetComponent(type) == null)
			{
				managerObject.AddComponent(type);
			}
		}
	}

	public class P31Error
	{
		public string message;
		public Dictionary<string, object> userInfo;
	}
}
