using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tints an image with the colour of the state that a live value names, whenever the value changes; a
/// value that no state names leaves the colour.
/// </summary>
public class SpriteUIColourResponse : MonoBehaviour
{
    [Serializable]
    public class State
    {
        public string Value;
        public Color Colour;

        public State(string Value, Color Colour)
        {
            this.Value = Value;
            this.Colour = Colour;
        }
    }

    public List<State> States = new List<State>();
    public Image ToUpdate;
    public string VarName;

    string Shown;

    void Update()
    {
        SharedVariable V = InteractionSystem.GetChange(VarName, ref Shown);
        if (V == null)
            return;
        State S = States.Find(x => x.Value == V.Value);
        if (S != null)
            ToUpdate.color = S.Colour;
    }
}
