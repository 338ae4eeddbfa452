using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// How properties show: the colours of a digital (STATUS) property's states, by property ID, in place of red
/// for 0 and green for 1.
/// </summary>
public class PropertyDisplay : MonoBehaviour
{
    [Serializable]
    public class Digital
    {
        public int ID;
        public Color Zero;
        public Color One;
    }

    public List<Digital> Digitals = new List<Digital>();
}
