using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The chat window: its entries, oldest at the top, and the field the user types into.
/// </summary>
public class TextChatSession : MonoBehaviour
{
	public InputField Entry;
	public RectTransform Content;
	public float Spacing = 30;
	public List<GameObject> ChatObjects = new List<GameObject>();

	public void AddChatObject(GameObject G)
	{
		G.transform.SetParent(Content, false);
		G.SetActive(true);
		ChatObjects.Add(G);
		UpdateChatObjects();
	}

	public void RemoveChatObject(GameObject G)
	{
		ChatObjects.Remove(G);
	}

	/// <summary>Lays the entries out again, one below another.</summary>
	public void UpdateChatObjects()
	{
		for (int i = 0; i < ChatObjects.Count; i++) {
			((RectTransform)ChatObjects[i].transform).anchoredPosition = new Vector2(0, -i * Spacing);
		}
	}

	/// <summary>Sends what is typed to the group.</summary>
	public void Send()
	{
		CollabConnection.Instance.SendTextMessageToGroup(Entry.text);
		Entry.text = string.Empty;
	}
}
