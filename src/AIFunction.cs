// A leaf of an AI tree: one step of an AIFlyer behaviour.
public delegate AIStatus AIFunction();
