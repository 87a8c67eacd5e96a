/*
 * Asset holding the colors and font that the FlexibleUI components copy onto buttons, panels,
 * sliders and text, created from the asset menu.
 */
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenu(menuName = "Flexible UI Data")]
public class FlexibleUIData : ScriptableObject {

    [Header("Button Colors")]
    public ColorBlock buttonColorBlock;

    [Header("Panel Color")]
    public Color imageColor;

    [Header("Slider Colors")]
    public ColorBlock sliderColorBlock;

    [Header("Text Attributes")]
    public Font font;
    public Color textColor;
}
