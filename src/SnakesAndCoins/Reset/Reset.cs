using UnityEngine;

public enum CameraFocusType
{
    Object,
    Tag,
}

public enum RenderMatrix
{
    Perspective,
    Orthographic,
}
