// Replacement for the sprite framework's node tree (FNode, FContainer, FStage). The tree works for
// real; drawing is a plain stand-in: nothing is drawn (the host prints the visible tree instead).
using System.Collections.Generic;

public class FNode
{
    public float x;
    public float y;
    public float scaleX = 1f;
    public float scaleY = 1f;
    public float rotation;
    public float alpha = 1f;
    public bool isVisible = true;
    public object data;

    internal FContainer _container;

    public float scale
    {
        get { return scaleX; }
        set { scaleX = value; scaleY = value; }
    }

    public void SetPosition(float newX, float newY)
    {
        x = newX;
        y = newY;
    }

    public void RemoveFromContainer()
    {
        if (_container != null)
            _container.RemoveChild(this);
    }

    // Moves this node to the top of its container's children (drawn last).
    public void MoveToFront()
    {
        if (_container != null)
            _container.AddChild(this);
    }

    // Moves this node to the bottom of its container's children (drawn first).
    public void MoveToBack()
    {
        if (_container == null)
            return;
        _container._children.Remove(this);
        _container._children.Insert(0, this);
    }
}

public class FContainer : FNode
{
    internal readonly List<FNode> _children = new List<FNode>();

    // Takes the node from its old container and puts it on top (the end of the list).
    public void AddChild(FNode node)
    {
        if (node._container != null)
            node._container._children.Remove(node);
        _children.Add(node);
        node._container = this;
    }

    public void RemoveChild(FNode node)
    {
        if (node._container != this)
            return;
        _children.Remove(node);
        node._container = null;
    }

    public void RemoveAllChildren()
    {
        foreach (FNode child in _children)
            child._container = null;
        _children.Clear();
    }

    // Host-facing: the children in drawing order, bottom first.
    public int GetChildCount()
    {
        return _children.Count;
    }

    public FNode GetChildAt(int index)
    {
        return _children[index];
    }
}

public class FStage : FContainer
{
    public FStage(string name)
    {
    }
}
