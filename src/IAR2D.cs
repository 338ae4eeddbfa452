using UnityEngine;

/// <summary>
/// Something that shows a 2-D card over a tracked object: AR2DCanvas hands it the overlay to build in, and
/// AROverlayInstance has it rebuild the card in another view.
/// </summary>
public interface IAR2D
{
    void SetOverlay(GameObject Overlay);
    void Refresh(string Mode);
}
