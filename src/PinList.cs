using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The "Pins" panel: the live values pinned from asset cards or received from other users, one row each
/// ("Name": the asset and property, "Value": the value), kept current by the live data source. The pins
/// stay for the session; the rows are made once the panel has opened.
/// </summary>
public class PinList : UITransition
{
    public class PinData
    {
        public string AssetName;
        public string Prop;
        public string Format;
        public string AssetID;
        public string Code;
    }

    public static PinList Instance;

    /// <summary>
    /// A row; its copies go beside it, 35 units apart.
    /// </summary>
    public GameObject PinTemplate;

    static List<PinData> Pins = new List<PinData>();
    int Rows;

    void Awake()
    {
        Instance = this;
        foreach (PinData P in Pins)
            Show(P);
    }

    public static List<PinData> GetPinList()
    {
        return Pins;
    }

    /// <summary>
    /// With Unique, a value that is pinned already is not pinned again.
    /// </summary>
    public static void AddPin(string AssetName, string Prop, string Format, string AssetID, string Code, bool Unique)
    {
        if (Unique && Pins.Exists(P => P.Code == Code))
            return;
        PinData New = new PinData { AssetName = AssetName, Prop = Prop, Format = Format, AssetID = AssetID, Code = Code };
        Pins.Add(New);
        if (Instance != null)
            Instance.Show(New);
    }

    void Show(PinData P)
    {
        GameObject Row = Instantiate<GameObject>(PinTemplate);
        Row.transform.SetParent(PinTemplate.transform.parent, false);
        ((RectTransform)Row.transform).anchoredPosition -= new Vector2(0, 35 * ++Rows);
        Row.name = "Pin " + P.Code;
        Row.transform.Find("Name").GetComponent<Text>().text = P.AssetName + " " + P.Prop;

        SharedVariable V = Row.AddComponent<SharedVariable>();
        V.Name = P.Prop;
        V.Value = string.Empty;
        V.Format = P.Format;
        TextUIUpdateResponse R = Row.AddComponent<TextUIUpdateResponse>();
        R.Prefix = string.Empty;
        R.VarName = Row.name + "." + V.Name;
        R.ToUpdate = Row.transform.Find("Value").GetComponent<Text>();
        Row.SetActive(true);

        DataCore.GetCore().GetComponent<InteractionSystem>().UpdateListUnder(Row);
        DataCore.GetCore().GetComponent<DynamicServerSource>().AddData(V, P.Code, false);
    }
}
