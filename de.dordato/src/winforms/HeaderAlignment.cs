/*
 * Serializable enum with three header alignment choices: left, right, centered.
 */
using System;

namespace de.dordato.winforms
{
    [System.Serializable]
    public enum HeaderAlignment 
    {
	    Left,
	    Right,
        Centered
    }
}
