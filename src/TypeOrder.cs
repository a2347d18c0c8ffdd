/*
 * Declares the three TypeOrder modes: Auto, Manual and Home.
 */
#region

using UnityEngine;

#endregion

public enum TypeOrder
{
    Auto,
    Manual,
    Home
}
