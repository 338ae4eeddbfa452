using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The status icons of an asset card: alert, upstream alert, zero energy, isolated and unknown isolation.
/// Refresh shows the icons that the flags call for; isolation and zero energy show only where the server
/// offers them. The alert icon also follows the alert variables added: it shows while one of them is raised.
/// </summary>
public class IconList : MonoBehaviour
{
    public int ARDIID;
    public bool InAlert, InUSAlert, InZeroEnergy, Isolated, UnknownIsolation;
    public bool ShowIsolation = true, ShowZeroEnergy = true;

    public GameObject AlertIcon, USAlertIcon, ZeroEnergyIcon, IsolatedIcon, UnknownIsolationIcon;

    List<SharedVariable> Alarms = new List<SharedVariable>();

    public void AddAlarmProperty(SharedVariable Alarm)
    {
        Alarms.Add(Alarm);
    }

    public void Refresh()
    {
        AlertIcon.SetActive(InAlert);
        USAlertIcon.SetActive(InUSAlert);
        ZeroEnergyIcon.SetActive(ShowZeroEnergy && InZeroEnergy);
        IsolatedIcon.SetActive(ShowIsolation && Isolated);
        UnknownIsolationIcon.SetActive(ShowIsolation && UnknownIsolation);
    }

    void Update()
    {
        if (Alarms.Count == 0)
            return;
        bool Raised = Alarms.Exists(A => A != null && A.Value != "0");
        if (Raised != InAlert)
        {
            InAlert = Raised;
            Refresh();
        }
    }
}
