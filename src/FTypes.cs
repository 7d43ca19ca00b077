/*
 * Touch and stage types: interfaces for receiving all touches at once or one at a time, a layer
 * update taking a depth, and plain value records.
 */
using UnityEngine;

public interface FMultiTouchableInterface
{
    void HandleMultiTouch(FTouch[] touches);
}


public interface FRenderableLayerInterface
{
    void Update(int depth);
}


public interface FSingleTouchableInterface
{
    bool HandleSingleTouchBegan(FTouch touch);
    void HandleSingleTouchMoved(FTouch touch);
    void HandleSingleTouchEnded(FTouch touch);
    void HandleSingleTouchCanceled(FTouch touch);

    int touchPriority { get; }
}


public struct FStageTransform
{
    public Vector3 position;
    public Quaternion rotation;
    public Vector3 localScale;
}


/// <summary>
/// One finger's state for a frame, with its phase as Unity's TouchPhase.
/// </summary>
public struct FTouch
{
    public int fingerId;
    public Vector2 position;
    public Vector2 deltaPosition;
    public float deltaTime;
    public int tapCount;
    public TouchPhase phase;
}
