/*
 * Copies the data asset's slider color block onto the required Slider, which Awake caches before
 * the first skin call.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Slider))]
public class FlexibleUISlider : FlexibleUI {

	private Slider slider;
	private void Awake(){
		slider = GetComponent<Slider>();
        Initialize();
	}

	protected override void OnSkinUI ()
	{
		base.OnSkinUI ();
		slider.colors = flexibleUIData.sliderColorBlock;

	}
}
