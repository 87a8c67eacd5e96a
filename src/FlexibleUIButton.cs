/*
 * Copies the data asset's button color block onto the required Button, which Awake caches before
 * the first skin call.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class FlexibleUIButton : FlexibleUI {

	private Button button;
	private void Awake(){
		button = GetComponent<Button>();
        Initialize();
	}

	protected override void OnSkinUI ()
	{
		base.OnSkinUI ();
		button.colors = flexibleUIData.buttonColorBlock;

	}
}
