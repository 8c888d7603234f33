/*
 * Copies an ArrayList into a new typed List, casting each element to T as it is enumerated.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class ArrayListExtensions  
{
	public static List<T> ToList<T>(this ArrayList arrayList)
	{
		List<T> list = new List<T>(arrayList.Count);
		foreach(T element in arrayList)
		{
			list.Add(element);
		}
		
		return list;
	}
}
