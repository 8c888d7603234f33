/*
 * Shows a user's profile portrait. UpdateUI first switches the view to a loading state and starts
 * an asynchronous portrait load on the fiber pool. The callback then shows either the loaded
 * texture or the default picture and hides the progress indicator.
 */
using UnityEngine;
using Fibers;

public class ProfilePictureLoader : MonoBehaviour
{
    public GameObject progressIndicator;
    public TextureQuad profilePicture;
    public GameObject defaultPicture;

    TactileCloudUser latestUser;

    public void UpdateUI(FacebookClient facebookClient, TactileCloudUser user)
    {
        // This marks which request is current, so the callback can tell whether it is stale.
        latestUser = user;

        // Default to the "loading" state until we figure out something else.
        profilePicture.gameObject.SetActive(false);
        defaultPicture.SetActive(true);
        progressIndicator.SetActive(true);

        FiberCtrl.Pool.Run(
            facebookClient.LoadPortrait(user.FacebookId,
                delegate(object error, Texture2D texture)
                {
                    // If UpdateUI was called again before this load finished, the result is
                    // dropped. Otherwise an older user's portrait could overwrite a newer one.
                    if (latestUser != user)
                    {
                        return;
                    }

                    // A missing texture is treated the same as an error.
                    if (error == null && texture != null)
                    {
                        // Success case: we have an image so show it.
                        profilePicture.gameObject.SetActive(true);
                        defaultPicture.SetActive(false);
                        profilePicture.SetTexture(texture);
                    }
                    else
                    {
                        // ERROR CASE: Use the default picture.
                        profilePicture.gameObject.SetActive(false);
                        defaultPicture.SetActive(true);
                    }

                    // We're done!
                    progressIndicator.SetActive(false);
                }
            ),
            true
        );
    }
}
