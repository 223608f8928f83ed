// The social networks a player links to the account (SocialProfile.network, App42Manager,
// SocialManager). The numbers are the slots of the "Social<n>ID/Name/Pic/Devices" prefs and cloud
// fields (AppData.Prefs, 1 to 10), which App42Manager walks from 1, and the indexes of
// SocialManager.LoadedFriends. SocialCommon.SocialNetwork is the separate list of share targets.
public enum SocialNetwork
{
    Facebook = 1,
    Twitter = 2,
    GooglePlus = 3
}
