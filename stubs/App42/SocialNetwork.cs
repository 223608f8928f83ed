// Stand-in for the social-network side of the App42 setup the game came with: the global
// SocialNetwork enum; its numbers key the "Social<n>ID/Name/Pic/Devices" fields of the cloud documents.
public enum SocialNetwork
{
    Facebook = 1,
    Twitter = 2,
    GooglePlus = 3
}
