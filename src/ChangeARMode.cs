/*
 * Advances the mode of the ARMode component on the core object.
 */
using UnityEngine;

public class ChangeARMode : MonoBehaviour
{
    public void NextARMode()
    {
        ARMode Mode = DataCore.GetCore().GetComponent<ARMode>();
        Mode.Next();
    }

}
