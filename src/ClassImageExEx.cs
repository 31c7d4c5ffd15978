/*
 * Two UI subclasses, one of Image and one of RawImage, that set their color to
 * MainInit.GetMainColor(1) right after the base Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class ImageColorEx : Image
{
    protected override void Awake()
    {
        base.Awake();
        color = MainInit.GetMainColor(1);
    }
}

public class RawImageColorEx : RawImage
{
    protected override void Awake()
    {
        base.Awake();
        color = MainInit.GetMainColor(1);
    }
}
