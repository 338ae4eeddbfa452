/*
 * A script step that places a light-shaft beacon at a named target. Begin finds the target through
 * VEAssetHierarchy and clones the first child of the scene object named LShaft. It then moves the
 * clone to the target and tells its LightShaft component which object it marks. If Color is set,
 * the clone is tinted, and the step always ends with Finished.
 */
using UnityEngine;
using System.Globalization;

public class scriptaddbeacon : ScriptStep {

    public string Target;
    public string Color;

    private GameObject theTarget;

    private GameObject lightShaft;

    public override void Begin()
    {
        Debug.Log("Attempting to add a beacon to " + Target);

		theTarget = VEAssetHierarchy.Find(Target, null);

        if (theTarget != null)
        {
            GameObject lightRef = GameObject.Find("LShaft");
            // The template child is switched on before cloning, so the copy starts active, and is
            // switched off again afterwards; a missing LShaft object throws here.
            GameObject lightPrefab = lightRef.transform.GetChild(0).gameObject;
            lightPrefab.SetActive(true);

            if (lightPrefab == null)
            {
                Debug.Log("Error: addbeacon lightshaft prefab couldnt be found");
            }
            else
            {
                lightPrefab.SetActive(true);
            }

            lightShaft = GameObject.Instantiate(lightPrefab);
            lightPrefab.SetActive(false);

            if(lightShaft == null)
            {
                Debug.Log("Error: addbeacon lightshaft prefab couldnt be instantiated");
            }
            else
            {
                Debug.Log("LightShaft Instantiated");
            }

            lightShaft.transform.position = theTarget.transform.position;

            lightShaft.AddComponent<ScriptedObject>();

            LightShaft lShaft = lightShaft.GetComponent<LightShaft>();

            lShaft.TargetObject = theTarget;
            lShaft.destroyThis = false;
            //Set color
            if (Color != null)
            {
                // Color is "r,g,b" or "r,g,b,a" with components from 0 to 1. For example, "1,0,0"
                // gives red with alpha 0.1; any other count of parts leaves a zeroed colour.
                string[] ColorMap = Color.Split(',');
                Color TheColor = new Color();
                if(ColorMap.Length == 4)
                {
                    TheColor.r = float.Parse(ColorMap[0], CultureInfo.InvariantCulture);
                    TheColor.g = float.Parse(ColorMap[1], CultureInfo.InvariantCulture);
                    TheColor.b = float.Parse(ColorMap[2], CultureInfo.InvariantCulture);
                    TheColor.a = float.Parse(ColorMap[3], CultureInfo.InvariantCulture);
                }
                else if(ColorMap.Length == 3)
                {
                    TheColor.r = float.Parse(ColorMap[0], CultureInfo.InvariantCulture);
                    TheColor.g = float.Parse(ColorMap[1], CultureInfo.InvariantCulture);
                    TheColor.b = float.Parse(ColorMap[2], CultureInfo.InvariantCulture);
                    TheColor.a = 0.1f;
                }

                // The same tint goes to the material's _TintColor and to the shaft's Light.
                lightShaft.GetComponentInChildren<MeshRenderer>().material.SetColor("_TintColor", TheColor);
                lightShaft.GetComponentInChildren<Light>().color = TheColor;
            }
        }
        else
        {
            Debug.Log("Error: Could not find target to add beacon: " + Target);
        }
        Finished();
    }

    public override void Cleanup()
    {
        base.Cleanup();
    }
}
