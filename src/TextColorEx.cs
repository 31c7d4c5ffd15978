using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Text whose colour comes from MainInit.GetMainColor(1), set once in Awake.
/// </summary>
public class TextColorEx : Text
{
    protected override void Awake()
    {
        base.Awake();
        color = MainInit.GetMainColor(1);
    }
}
