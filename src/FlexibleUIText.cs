/*
 * Copies the data asset's text color onto the required Text and, only while useMainFont is set,
 * its font too, leaving other fonts untouched.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class FlexibleUIText : FlexibleUI {

	private Text text;

    public bool useMainFont = true;

	private void Awake(){
		text = GetComponent<Text>();
        Initialize();
    }

	protected override void OnSkinUI ()
	{
		base.OnSkinUI ();
		text.color = flexibleUIData.textColor;
		if(useMainFont){
			text.font = flexibleUIData.font;
		}
	}
}
