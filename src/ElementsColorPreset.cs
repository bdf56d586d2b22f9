/*
 * A ScriptableObject asset, made from an editor menu entry, holding three lists of colors: good,
 * bad and neutral.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "ColorPreset", menuName = "Scenario/ColorPreset")]

[Serializable]
public class ElementsColorPreset : ScriptableObject
{
	public List<Color> goodColor;
	public List<Color> badColor;
	public List<Color> neutralColor;
	
}
