/// <summary>
/// Request data tagged with the "invite" request type, built either empty or for a given cloud id
/// and Facebook id.
/// </summary>
public class FacebookInviteRequestData : FacebookRequestData
{
    public const string REQUEST_TYPE= "invite";
    
    
    public FacebookInviteRequestData() : base(REQUEST_TYPE) {
    }

    public FacebookInviteRequestData(string cloudId,string facebookId)
        :base(REQUEST_TYPE,cloudId,facebookId) {
    }

}
