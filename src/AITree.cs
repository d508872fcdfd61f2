using System.Collections.Generic;
using UnityEngine;

// A behaviour tree for AIFlyer, assigned as an asset. It is an asset rather than an inline
// serializable class so that an AIFlyer without one keeps a null aiTree and flies its fixed logic.
public class AITree : ScriptableObject
{
    public AINode treeRoot;
}

// The logic of one tree node; visualNode is the node that holds it in the tree.
public class AINode
{
    public AINodeType nodeType;
    // Read only for Leaf nodes.
    public AINodeLeafType leafType;
    public TreeNode visualNode;
}

public class TreeNode
{
    // An AINode in an AI tree.
    public object data;
    public List<TreeNode> children = new List<TreeNode>();
}

public enum AINodeType
{
    Sequence,
    Selector,
    Leaf
}

// Keys of AIFlyer's leaf functions. Follow and Patrol have leaf functions in AIFlyer but are not
// registered by InitAITree.
public enum AINodeLeafType
{
    Seek,
    DontKillYourself,
    FindTarget,
    AirCombatEngage,
    AirCombatDisengage,
    Follow,
    Patrol
}
