/*
 * Looks up a price by exact ID in list order, returning the first match or null when none matches.
 */
using System.Collections.Generic;
using UnityEngine;


public static class PriceDefinitionExtensions
{
	public static PriceDefinition GetPrice( this List<PriceDefinition> priceList, string id )
	{
	    for( int i = 0; i < priceList.Count; i++ )
	    {
	        if( priceList[i].ID == id )
	            return priceList[i];
	    }
	
	    return null;
	}
}
