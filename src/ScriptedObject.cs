/*
 * An empty component that script steps add to tag the objects they create.
 */
using UnityEngine;

public class ScriptedObject : MonoBehaviour {
}
