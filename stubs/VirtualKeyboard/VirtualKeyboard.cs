// Stand-in for the operating system's on-screen keyboard: showing and hiding it is logged and kept as a flag.
using UnityEngine;

public class VirtualKeyboard
{
    public bool Shown { get; private set; }

    public void ShowOnScreenKeyboard()
    {
        Shown = true;
        Debug.Log("On-screen keyboard shown");
    }

    public void HideOnScreenKeyboard()
    {
        Shown = false;
        Debug.Log("On-screen keyboard hidden");
    }
}
