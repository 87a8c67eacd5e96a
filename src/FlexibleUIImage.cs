/*
 * Sets the required Image's color from the data asset's panel color, with the Image cached in
 * Awake before skinning.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class FlexibleUIImage : FlexibleUI {

	private Image image;
	private void Awake(){
		image = GetComponent<Image>();
        Initialize();
	}

	protected override void OnSkinUI ()
	{
		base.OnSkinUI ();
		image.color = flexibleUIData.imageColor;
	}
}
