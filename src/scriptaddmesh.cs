/*
 * A script step that downloads an FBX or OBJ model and an optional texture, builds a textured,
 * coloured and scaled object from them, and registers it with ScriptAddonAttach for placement
 * relative to a marker. Begin requests the resources, works out the marker ID and the world
 * offset, and either reuses an attachable with the same Name or prepares a new one. OnUpdate waits
 * until both downloads succeed, builds the object, fills in the attachable and marks the step
 * persistent. Cleanup removes the attachable again. A failed download, an unknown model type or an
 * exception ends the step through Finished.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Globalization;

public class scriptaddmesh : ScriptStep {

    public string File;
    public string Name;
    public string Texture;
    public string Color;
    public string Target;
    /// <summary>
    /// Offset, Rotation and Scale are comma-separated x,y,z text read with invariant decimals.
    /// </summary>
    public string Offset = "0,0,0";
    public string Rotation = "0,0,0";
	public string Scale = "1,1,1";
	/// <summary>
	/// If set, Rect holds two x,y,z corners separated by a space and replaces Offset and Scale: the
	/// object is centred in that box and sized to it.
	/// </summary>
	public string Rect = string.Empty;
    public string Transparent = "false";

    private ScriptSystem2.ScriptResource SR;
    private ScriptSystem2.ScriptResource TextureResource;

    private GameObject theObject;

    ScriptAddonAttach.Attachable Attachment;

    /// <summary>
    /// True when an attachable with this step's Name already existed; it is then refilled but not
    /// attached again.
    /// </summary>
    bool Found = false;

    Bounds RectBounds;

    Vector3 VOffset = Vector3.zero;
	Vector3 OffsetAngle = Vector3.zero;

	string MarkerSTR = string.Empty;

    public override void Begin()
    {
        if (File != null)
        {
            //Then request the file

            SR = Parent.GetExternalResource(File);

            //if theres a texture provided request that also
            if (Texture != null)
            {
                TextureResource = Parent.GetExternalResource(Texture);
            }
            //Initiate a search for the target object
            if (Target != null)
            {
                // A Target starting with '!' names a marker. Remove(0,1) drops the first
                // character, so "!12" gives "12".
                if(Target.Contains("!")){
                    try{
                        MarkerSTR = Target.Remove(0,1);
                    }catch{
                        Debug.LogError("Error: " + Target + " is not a valid MarkerID");
                    }
                }
            }

			// With no Target, the parent script supplies the marker ID, where -1 means none.
			if(Target == null || Target == string.Empty){
				if(Parent.MarkerID != -1){
					MarkerSTR = Parent.MarkerID.ToString();
                }
			}

			this.Found = false;

			// The fallback name used when Name is empty; for example, marker 5 gives "-5".
			string nameid = Name + "-" + MarkerSTR;

			ScriptAddonAttach.Attachable ExistingAttach = null;
			// The match is by Name, not by nameid, and the first match wins.
			foreach(ScriptAddonAttach.Attachable A in ScriptAddonAttach.Instance.Attachables){
				if(A.Name == this.Name) {
					this.Found = true;
					ExistingAttach = A;
					break;
				}
			}
			//Parse and create the applied world offset
			Vector3 WorldOffset = Vector3.zero;
			if(Rect == string.Empty){
				string[] OffXYZ = Offset.Split(',');
	            WorldOffset = new Vector3(float.Parse(OffXYZ[0], CultureInfo.InvariantCulture), float.Parse(OffXYZ[1], CultureInfo.InvariantCulture), float.Parse(OffXYZ[2], CultureInfo.InvariantCulture));
	            // For example, Offset "1,0,2" with WorldScale s gives (s,0,2s).
	            WorldOffset *= ScriptAddonAttach.WorldScale;
			}else{
				string[] MinMaxRect = Rect.Split(new char[]{' '});
				// Corners are scaled by WorldScale/10. The bounds start at RectMin with zero size,
				// so Encapsulate yields exactly the box of the two corners, in either order.
				Vector3 RectMin = ScriptStep.ParseVector3(MinMaxRect[0]) * ScriptAddonAttach.WorldScale  / 10;
				Vector3 RectMax = ScriptStep.ParseVector3(MinMaxRect[1]) * ScriptAddonAttach.WorldScale / 10;
				RectBounds = new Bounds(RectMin, Vector3.zero);
				RectBounds.Encapsulate(RectMin);
				RectBounds.Encapsulate(RectMax);
				// Scaling the centre by 10 makes the offset the box centre times WorldScale; for
				// example, corners 0,0,0 and 2,2,2 give (1,1,1)*WorldScale.
				WorldOffset = RectBounds.center * 10;
			}
            VOffset = WorldOffset;

			if(!this.Found){
				ExistingAttach = new ScriptAddonAttach.Attachable();
				// A new attachable takes Name, or nameid when Name is empty.
				if(string.IsNullOrEmpty(Name)){
					ExistingAttach.Name = nameid;
				}else{
					ExistingAttach.Name = Name;
				}
			}

			Attachment = ExistingAttach;

        }
        else
        {
            Debug.Log("Error no file argument in script");
            Finished();
        }
    }

    public override void Cleanup()
    {
        base.Cleanup();
		// Removes the attachable this step filled in, including one found by Name in Begin.
		ScriptAddonAttach.Remove(Attachment);
    }

    /// <summary>
    /// Called repeatedly; nothing is built while either download is still pending.
    /// </summary>
    public override void OnUpdate()
    {
        if (SR.State == ScriptSystem2.ScriptResource.DownloadState.success)
        {
            if (Texture == null || TextureResource.State == ScriptSystem2.ScriptResource.DownloadState.success)
            {
                try
                {
                    // The type is the text after the last '.', lowercased: "Models/Tree.OBJ" gives
                    // "obj". Any other type leaves theObject null and ends the step below.
                    string FileType = File.ToLower();
                    string[] FileHierarchy = FileType.Split('.');
                    FileType = FileHierarchy[FileHierarchy.Length - 1];
                    switch (FileType)
                    {
                        case "fbx":
                            try
                            {
                                MemoryStream fbxobj = new MemoryStream(SR.Content.bytes);
                                theObject = FBXCreator.CreateFromBinary(fbxobj, false);
                            }
                            catch (System.Exception E)
                            {
                                Debug.LogError("Unable to load 3D model due to exception - " + E.Message + " / " + E.StackTrace);
                            }
                            break;
                        case "obj":
                            try
                            {
                                theObject = OBJCreator.CreateFromText(SR.Content.text, "AssetInfo", false);
                            }
                            catch (System.Exception E)
                            {
                                Debug.LogError("Unable to load 3D model due to exception - " + E.Message + " / " + E.StackTrace);
                            }
                            break;
                        default:
                            break;
                    }
                    if (theObject == null)
                    {
                        Debug.Log("Failed to create mesh on script: " + Parent.ScriptName);
                        Finished();
                        return;
                    }

                    if(theObject.GetComponent<MeshRenderer>() == null)
                    {
                        theObject.AddComponent<MeshRenderer>();
                    }

                    string ShaderSwitching = "Standard";
                    // Transparent meshes use an alpha-blended particle shader; all others use
                    // Standard.
                    if (BoolActive(Transparent))
                    {
                        ShaderSwitching = "Particles/Alpha Blended";
                    }

                    Material MatPreload = new Material(Shader.Find(ShaderSwitching));

                    if (Texture != null)
                    {
                        //Make a texture from file
                        Texture2D newTexture = new Texture2D(TextureResource.Content.texture.width, TextureResource.Content.texture.height);
                        TextureResource.Content.LoadImageIntoTexture(newTexture);

                        //also bind texture to material preload
                        MatPreload.SetTexture("_MainTex", newTexture);
                        
                    }

                    //set the color

                    if (Color != null)
                    {
                        float c = 1.0f;
                        float r = c;
                        float g = c;
                        float b = c;
                        float a = c;

                        // Color is "r,g,b" or "r,g,b,a" in 0-1. Fewer than three parts leave
                        // white, and a missing alpha gives 1.
                        string[] SplitCols = Color.Split(',');
                        if (SplitCols.Length > 2)
                        {
                            r = float.Parse(SplitCols[0], CultureInfo.InvariantCulture);
                            g = float.Parse(SplitCols[1], CultureInfo.InvariantCulture);
                            b = float.Parse(SplitCols[2], CultureInfo.InvariantCulture);
                            if (SplitCols.Length > 3)
                            {
                                a = float.Parse(SplitCols[3], CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                a = 1.0f;
                            }
                        }
                        MatPreload.SetColor("_Color", new Color(r, g, b, a));
                    }

                    //bind material
                    theObject.GetComponent<MeshRenderer>().material = MatPreload;

                    theObject.AddComponent<ScriptedObject>();

   

                    //Now since this is an addMesh we want to set and store this as an AddonAnchor that will get
                    //iterated over and run through at the beginning of each time a marker is found
                    //This object must also be added with an offset position relative to the scene relative to the marker

                    //then create a new anchor
					theObject.AddComponent<MeshRenderer>();
					theObject.AddComponent<MeshFilter>();
					if(Name != null && Name != string.Empty){
						theObject.name = Name;
					}
					// Fills the attachable prepared in Begin, so a reused one gets the new object,
					// offset and rotation.
					ScriptAddonAttach.Attachable NewAnchor = this.Attachment;
					NewAnchor.Object = theObject;
					NewAnchor.Offset = this.VOffset;
					if(MarkerSTR != string.Empty){
						// Ties the anchor to the marker given by Target or by the parent script.
						// Text such as "abc" from "!abc" makes int.Parse throw, which the catch
						// below logs.
						NewAnchor.MarkerID = int.Parse(MarkerSTR);
					}
					string[] theRotation = Rotation.Split(',');

					// The rotation is reset, then set from Rotation in degrees; for example,
					// "0,90,0" turns the object 90 degrees about y.
					NewAnchor.Object.transform.rotation = Quaternion.identity;
					
					OffsetAngle = new Vector3( float.Parse(theRotation[0], CultureInfo.InvariantCulture),float.Parse(theRotation[1], CultureInfo.InvariantCulture),float.Parse(theRotation[2], CultureInfo.InvariantCulture) );
					NewAnchor.Object.transform.localRotation = Quaternion.Euler(OffsetAngle);
					NewAnchor.Object.SetActive(true);

					Vector3 ScaleOffset = Vector3.one;
					if(Rect == string.Empty){
						ScaleOffset = ScriptStep.ParseVector3(Scale);
					}else{
						// With Rect, the scale is the box size (corners times WorldScale/10),
						// which is then multiplied by WorldScale below.
						ScaleOffset = RectBounds.size;
					}

					ScaleOffset *= ScriptAddonAttach.WorldScale;
					NewAnchor.Object.transform.localScale = ScaleOffset;
					NewAnchor.RotationOffset = OffsetAngle;
					NewAnchor.LockRotationToTag = true;

					NewAnchor.ScriptSystem = this.Parent;
					// Only a new attachable is attached; a reused one is already in
					// ScriptAddonAttach's list.
					if(!this.Found){
						ScriptAddonAttach.Attach(NewAnchor);
					}

					// Set only after a successful build, so a build that throws ends as an
					// ordinary step.
					this.State = ScriptStep.StepStyle.persistent;
					this.Attachment = NewAnchor;

                }
                catch (System.Exception E)
                {
                    Debug.LogError("Error: failed to create mesh: " + E.Message + " / " + E.StackTrace);
                }
                // Once both downloads have succeeded, Finished runs whether the build worked or
                // threw.
                Finished();
            }
        }

        // Checked after the success branch, so a failed texture ends the step even when the model
        // arrived.
        if (SR.State == ScriptSystem2.ScriptResource.DownloadState.failed || (Texture != null && TextureResource.State == ScriptSystem2.ScriptResource.DownloadState.failed) )
        {
            Debug.Log("Error: Problems loading mesh or texture " + File + " " + Texture );
            Finished();
        }
    }
}
