/// <summary>What a share is about.</summary>
public enum IShareType
{
	All,
	Asset,
	Broadcast,
	URL,
	User
}
