/*
 * A serializable pairing of a string tag with its sprite.
 */
using System;
using UnityEngine;

[Serializable]
public class RecipeTagIconEntry
{
    public string tag;
    public Sprite icon;
}
