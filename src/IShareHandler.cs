/// <summary>
/// A kind of share between users. The sender's share goes in the chat as "SHARE^" + GetPayload(), which
/// starts with the handler's ShareCommand and a '^'; the receiver's chat offers it under ActionName, and
/// accepting it hands the rest, the payload, to HandleShare. ShareName is its name in the share menu.
/// </summary>
public interface IShareHandler
{
	string ShareCommand { get; }
	string ShareName();
	string ActionName(string User, string Payload);
	bool CloseOnAccept();
	bool RemoveOnAccept();
	string GetPayload();
	IShareType GetShareType();
	void HandleShare(string Payload);
}
