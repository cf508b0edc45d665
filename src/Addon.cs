using UnityEngine;

/// <summary>
/// Per-addon reskin data for a vehicle.
/// </summary>
public class Addon : MonoBehaviour
{
    public Classes.VehicleInfo.ConfsetType type;	// type of addon (window tint, spoiler and secondaryColor addons for now)
    public int value;								// extra information of any kind (e.g. color)
    public Texture texture;							// texture of the addon
    public Camera camera;							// camera used for reskinning
    public Texture mask;							// mask for the reskining
    public Rect srcRect;							// source rect of the reskinning (in uvs)
    public Rect dstRect;							// destination rect of the reskinning (in uvs)
}
