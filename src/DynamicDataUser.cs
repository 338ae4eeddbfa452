using UnityEngine;

/// <summary>
/// Marks an object whose variables are fed from the live data source.
/// </summary>
public class DynamicDataUser : MonoBehaviour
{
}
