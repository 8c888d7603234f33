/*
 * Replaces the texture on a GUITexture, Material or MeshRenderer with the asset Language.GetAsset
 * returns under that texture's name, leaving it unchanged when nothing is found. Awake applies
 * this to the assigned target, and the static overload works on any object.
 */
using UnityEngine;

public class LocalizedAsset : MonoBehaviour
{
	public Object localizeTarget;
	
	public void Awake( )
	{
		LocalizeAsset(localizeTarget);
	}

	public void LocalizeAsset( )
	{
		LocalizeAsset(localizeTarget);
	}

	public static void LocalizeAsset( Object target )
	{
		if( target == null ) return;

		// Exact type comparison, so subclasses of these types fall through untouched.
		if( target.GetType( ) == typeof(GUITexture) )
		{
			GUITexture texture = target as GUITexture;
			if( texture.texture != null )
			{
				Texture localizedTexture = Language.GetAsset(texture.texture.name) as Texture;
				if( localizedTexture != null )
				{
					texture.texture = localizedTexture;
				}
			}
		}
		else if( target.GetType( ) == typeof(Material) )
		{
			Material material = target as Material;
			if( material.mainTexture != null )
			{
				Texture localizedTexture = Language.GetAsset(material.mainTexture.name) as Texture;
				if( localizedTexture != null )
				{
					material.mainTexture = localizedTexture;
				}
			}
		}
		else if( target.GetType( ) == typeof(MeshRenderer) )
		{
			MeshRenderer renderer = target as MeshRenderer;
			if( renderer.material.mainTexture != null )
			{
				Texture localizedTexture = Language.GetAsset(renderer.material.mainTexture.name) as Texture;
				if( localizedTexture != null )
				{
					renderer.material.mainTexture = localizedTexture;
				}
			}
		}
	}
}
