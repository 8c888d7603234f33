/*
 * On first access to instance, creates one GameObject named "sdkObject" carrying SdkWork and keeps
 * it across scene loads; later accesses reuse it.
 */
using UnityEngine;

public class SdkWorkManager : MonoBehaviour
{
	private static SdkWork _instance;
	public static SdkWork instance
	{  
		get
		{  
			if( _instance == null )
			{
				_instance = new GameObject().AddComponent<SdkWork>();
				_instance.name = "sdkObject";
				GameObject.DontDestroyOnLoad(_instance.gameObject);
			}
			return _instance;
		}  
	}

}
