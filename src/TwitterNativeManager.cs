using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Prime31;


#if UNITY_IOS

public class TwitterNativeManager : AbstractManager
{
	// Fired when the tweet composer is closed. The int value is the composer's result code.
	public static event Action<int> tweetComposerHiddenEvent;

	// The first parameter will be true if you have Twitter accounts and access has been granted. If true, usernames will have a List of the usernames
	public static event Action<bool,List<string>> twitterUsernamesResultEvent;


	static TwitterNativeManager()
	{
		AbstractManager.initialize( typeof( TwitterNativeManager ) );
	}


	public void TweetComposerHidden( string resultCode )
	{
		if( tweetComposerHiddenEvent != null )
			tweetComposerHiddenEvent( int.Parse( resultCode ) );
	}


	public void TwitterUsersnamesResult( string json )
	{
		if( twitterUsernamesResultEvent != null )
		{
			var granted = false;
			var usernames = new List<string>();
			if( json != null && json.Length > 0 )
			{
				var dict = json.hashtableFromJson();
				if( dict.ContainsKey( "granted" ) )
					granted = (bool)dict["granted"];
				
				if( dict.ContainsKey( "usernames" ) )
					usernames = JsonSerializer.ArrayListToGenericList<string>( (ArrayList)dict["usernames"] );
			}

			twitterUsernamesResultEvent( granted, usernames );
		}
	}

}
#endif
