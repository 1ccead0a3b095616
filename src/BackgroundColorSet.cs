using System;
using UnityEngine;

/// <summary>
/// The three colours of the background gradient.
/// </summary>
[Serializable]
public class BackgroundColorSet
{
    public Color bottomColor;
    public Color middleColor;
    public Color topColor;
}
